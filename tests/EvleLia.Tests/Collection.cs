namespace EvleLia.Tests;

/// <summary>
/// Page tests run one at a time: MAUI's static state (the current application, the dispatcher,
/// the bridged Essentials) is one per process.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class AppCollection
{
    public const string Name = "App";
}

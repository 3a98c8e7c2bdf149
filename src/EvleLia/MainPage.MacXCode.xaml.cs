#define MacCatalyst
#define PELMEREXUI
#if MacCatalyst
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using NLog;
using PelmerexLink;
using PelmerexProcessor;
using LorraLix;
using PelmerexWorkController;
using Exception = System.Exception; // needed to avoid ambiguity with Microsoft.Maui.Controls.Xaml.Exception
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace EvleLia;

public partial class MainPage : ContentPage
{
}
#endif

#define MacCatalyst
#define PELMEREXUI
#if MacCatalyst
using Microsoft.Maui.Controls;

namespace EvleLia;

public partial class MainPage : ContentPage
{
}
#endif

/*
 * Adds a sealed nested partial class, with an empty parameterless constructor, to MainPage.
 */
using Microsoft.Maui.Controls;

namespace EvleLia;

public partial class MainPage : ContentPage
{
	private sealed partial class cr
	{
		public cr()
		{
		}
	}
}

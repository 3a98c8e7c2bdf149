/*
 * Builds a resource dictionary of named Button, Entry and Editor styles. InitializeComponent adds
 * each family's base style before the variants that derive from it through BasedOn; AddStyle
 * resolves that base by key with StaticResource, which searches this dictionary first and then the
 * application's resources.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace __XamlGeneratedCode__;

[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources/Styles/Styles_Controls.Windows.xaml")]
[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
public partial class __Type29A42CD7934B8222 : global::Microsoft.Maui.Controls.ResourceDictionary
{
    /// <summary>
    /// Order matters here: a variant naming a base that has not been added yet makes StaticResource
    /// throw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
    private void InitializeComponent()
    {
        // Action buttons
        AddStyle("ZPActionButtonBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, StaticResource("ZPMenuTextNotSelected")),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(VisualElement.HeightRequestProperty, 32d),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(Button.CornerRadiusProperty, 4),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End));
        AddStyle("ZPActionButtonUnselected", typeof(Button), "ZPActionButtonBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonDefault")));
        AddStyle("ZPActionButtonHover", typeof(Button), "ZPActionButtonBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonHover")));
        AddStyle("ZPActionButtonPressed", typeof(Button), "ZPActionButtonBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonPress")));

        // Orange action buttons
        AddStyle("ZPActionButtonOrangeBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, StaticResource("ZPMenuTextNotSelected")),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(VisualElement.WidthRequestProperty, 142d),
            CreateSetter(VisualElement.HeightRequestProperty, 32d),
            CreateSetter(Button.CornerRadiusProperty, 4),
            CreateSetter(View.MarginProperty, new Thickness(0d, 10d, 0d, 0d)),
            CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Start),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End));
        AddStyle("ZPActionButtonOrangeUnselected", typeof(Button), "ZPActionButtonOrangeBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonClick")),
            CreateSetter(Button.TextColorProperty, StaticResource("ZPMenuTextSelected")));
        AddStyle("ZPActionButtonOrangeHover", typeof(Button), "ZPActionButtonOrangeBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonDefault")));
        AddStyle("ZPActionButtonOrangePressed", typeof(Button), "ZPActionButtonOrangeBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonHover")));
        AddStyle("ZPActionButtonOrangeDisabled", typeof(Button), "ZPActionButtonOrangeBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonDisabledBackground")),
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonDisabledText")));

        // Rounded navigation buttons
        AddStyle("ZPNavigationButtonRoundedBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, StaticResource("ZPMenuTextNotSelected")),
            CreateSetter(Button.BorderWidthProperty, 2d),
            CreateSetter(Button.CornerRadiusProperty, 12),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonBorder")),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
            CreateSetter(View.MarginProperty, new Thickness(6d, 0d, 26d, 0d)),
            CreateSetter(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(VisualElement.WidthRequestProperty, 114d),
            CreateSetter(VisualElement.HeightRequestProperty, 25d),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End));
        AddStyle("ZPNavigationButtonRoundedUnselected", typeof(Button), "ZPNavigationButtonRoundedBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonDefault")));
        AddStyle("ZPNavigationButtonRoundedHover", typeof(Button), "ZPNavigationButtonRoundedBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonHover")));
        AddStyle("ZPNavigationButtonRoundedPressed", typeof(Button), "ZPNavigationButtonRoundedBase",
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonPress")));

        // View buttons
        AddStyle("ZPViewButtonBase", typeof(Button), null,
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonBackground")),
            CreateSetter(Button.BorderWidthProperty, 1d),
            CreateSetter(Button.CornerRadiusProperty, 4),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.PaddingProperty, new Thickness(0d, 0d, 7d, 0d)),
            CreateSetter(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(VisualElement.WidthRequestProperty, 58d),
            CreateSetter(VisualElement.HeightRequestProperty, 31d),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Start),
            CreateSetter(Button.PaddingProperty, new Thickness(1d)),
            CreateSetter(Button.ContentLayoutProperty, new Button.ButtonContentTypeConverter().ConvertFromInvariantString("Right,4")));
        AddStyle("ZPViewButtonUnselected", typeof(Button), "ZPViewButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("view_unselected.png")));
        AddStyle("ZPViewButtonHover", typeof(Button), "ZPViewButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonHover")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonHover")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("view_hover.png")));
        AddStyle("ZPViewButtonPressed", typeof(Button), "ZPViewButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonPress")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonPress")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("view_pressed.png")));

        // Back buttons
        AddStyle("ZPBackButtonBase", typeof(Button), null,
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPButtonBackground")),
            CreateSetter(Button.BorderWidthProperty, 2d),
            CreateSetter(Button.CornerRadiusProperty, 4),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(VisualElement.WidthRequestProperty, 80d),
            CreateSetter(VisualElement.HeightRequestProperty, 30d),
            CreateSetter(Button.ContentLayoutProperty, new Button.ButtonContentTypeConverter().ConvertFromInvariantString("Right")));
        AddStyle("ZPBackButtonUnselected", typeof(Button), "ZPBackButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_unselected.png")));
        AddStyle("ZPBackButtonHover", typeof(Button), "ZPBackButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonHover")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonHover")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_hover.png")));
        AddStyle("ZPBackButtonPressed", typeof(Button), "ZPBackButtonBase",
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonPress")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonPress")),
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("backbutton_pressed.png")));

        // Checkboxes
        AddStyle("ZPCheckboxBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, Colors.White),
            CreateSetter(Button.BorderWidthProperty, 0d),
            CreateSetter(Button.CornerRadiusProperty, 0),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
            CreateSetter(VisualElement.WidthRequestProperty, 40d),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Start),
            CreateSetter(VisualElement.HeightRequestProperty, 25d),
            CreateSetter(VisualElement.BackgroundColorProperty, Colors.Transparent));
        AddStyle("ZPCheckboxUnselected", typeof(Button), "ZPCheckboxBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_unselected.png")));
        AddStyle("ZPCheckboxHover", typeof(Button), "ZPCheckboxBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_hover.png")));
        AddStyle("ZPCheckboxPressed", typeof(Button), "ZPCheckboxBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_pressed.png")));
        AddStyle("ZPCheckboxSelected", typeof(Button), "ZPCheckboxBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkbox_selected.png")));

        // Checkboxes with text
        AddStyle("ZPCheckboxWithTextBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(Button.BorderColorProperty, StaticResource("ZPButtonDefault")),
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPInputBackground")),
            CreateSetter(Button.BorderWidthProperty, 2d),
            CreateSetter(Button.CornerRadiusProperty, 4),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.LineBreakModeProperty, LineBreakMode.WordWrap),
            CreateSetter(Button.FontSizeProperty, 12d),
            CreateSetter(Button.PaddingProperty, new Thickness(7d)),
            CreateSetter(VisualElement.WidthRequestProperty, 165d),
            CreateSetter(VisualElement.HeightRequestProperty, 30d),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End));
        AddStyle("ZPCheckboxWithTextUnselected", typeof(Button), "ZPCheckboxWithTextBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_unselected.png")));
        AddStyle("ZPCheckboxWithTextHover", typeof(Button), "ZPCheckboxWithTextBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_hover.png")));
        AddStyle("ZPCheckboxWithTextPressed", typeof(Button), "ZPCheckboxWithTextBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_pressed.png")));
        AddStyle("ZPCheckboxWithTextSelected", typeof(Button), "ZPCheckboxWithTextBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("checkboxwithtext_selected.png")));

        // Entries
        AddStyle("ZPEntryBase", typeof(Entry), null,
            CreateSetter(Entry.FontFamilyProperty, "Nunito"),
            CreateSetter(Entry.FontSizeProperty, 12d),
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPInputBackground")),
            CreateSetter(Entry.TextColorProperty, StaticResource("ZPMainForeground")),
            CreateSetter(Entry.PlaceholderColorProperty, StaticResource("ZPPlaceHolder")),
            CreateSetter(Entry.IsTextPredictionEnabledProperty, false),
            CreateSetter(InputView.IsSpellCheckEnabledProperty, false));
        AddStyle("ZPEntryNoText", typeof(Entry), "ZPEntryBase",
            CreateSetter(Entry.FontAttributesProperty, FontAttributes.Italic));
        AddStyle("ZPEntryWithText", typeof(Entry), "ZPEntryBase",
            CreateSetter(Entry.FontAttributesProperty, FontAttributes.None));

        // Editors
        AddStyle("ZPEditorBase", typeof(Editor), null,
            CreateSetter(Editor.FontFamilyProperty, "Nunito"),
            CreateSetter(Editor.FontSizeProperty, 12d),
            CreateSetter(Editor.VerticalTextAlignmentProperty, TextAlignment.Start),
            CreateSetter(View.MarginProperty, new Thickness(0d, 10d)),
            CreateSetter(VisualElement.BackgroundColorProperty, StaticResource("ZPInputBackground")),
            CreateSetter(Editor.TextColorProperty, StaticResource("ZPMainForeground")),
            CreateSetter(Editor.PlaceholderColorProperty, StaticResource("ZPPlaceHolder")),
            CreateSetter(VisualElement.HeightRequestProperty, 100d),
            CreateSetter(Editor.IsTextPredictionEnabledProperty, false));
        AddStyle("ZPEditorNoText", typeof(Editor), "ZPEditorBase",
            CreateSetter(Editor.FontAttributesProperty, FontAttributes.Italic));
        AddStyle("ZPEditorWithText", typeof(Editor), "ZPEditorBase",
            CreateSetter(Editor.FontAttributesProperty, FontAttributes.None));

        // Delete buttons
        AddStyle("ZPDeleteButtonBase", typeof(Button), null,
            CreateSetter(Button.TextColorProperty, Colors.White),
            CreateSetter(Button.BorderWidthProperty, 0d),
            CreateSetter(Button.CornerRadiusProperty, 0),
            CreateSetter(Button.FontFamilyProperty, "Nunito"),
            CreateSetter(Button.PaddingProperty, new Thickness(6d, 0d, 7d, 0d)),
            CreateSetter(VisualElement.WidthRequestProperty, 40d),
            CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Start),
            CreateSetter(VisualElement.HeightRequestProperty, 25d),
            CreateSetter(VisualElement.BackgroundColorProperty, Colors.Transparent));
        AddStyle("ZPDeleteButtonUnselected", typeof(Button), "ZPDeleteButtonBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("delete_unselected.png")));
        AddStyle("ZPDeleteButtonHover", typeof(Button), "ZPDeleteButtonBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("delete_hover.png")));
        AddStyle("ZPDeleteButtonPressed", typeof(Button), "ZPDeleteButtonBase",
            CreateSetter(Button.ImageSourceProperty, ImageSource.FromFile("delete_pressed.png")));
    }

    private static Setter CreateSetter(BindableProperty property, object value)
    {
        return new Setter { Property = property, Value = value };
    }

    private void AddStyle(string key, Type targetType, string basedOnKey, params Setter[] setters)
    {
        var style = new Style(targetType);
        // A null base key leaves the style standalone.
        if (basedOnKey != null)
            style.BasedOn = (Style)StaticResource(basedOnKey);
        foreach (var setter in setters)
            style.Setters.Add(setter);
        Add(key, style);
    }

    private object StaticResource(string key)
    {
        if (TryGetValue(key, out var value))
            return value;
        // Color keys missing from this dictionary can still resolve from application resources,
        // but only when Application.Current exists.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}

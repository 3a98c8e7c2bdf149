using EvleLia.Controls;

namespace EvleLia;

public partial class MainPage
{
#region Tabs

    /// <summary>
    /// A tab was clicked in the upload and download summary or in the project summary.
    /// </summary>
    private void OnTabClicked(object sender, EventArgs e)
    {
        if (sender is Button tab)
            ProcessTabClicked(tab);
    }

    /// <summary>
    /// Selects the tab, unselects the other tabs of its group, and shows only the content that
    /// belongs to the tab.
    /// </summary>
    private void ProcessTabClicked(Button tab)
    {
        (Button Tab, View TabContent)[] tabGroup = tab == TabUpload || tab == TabDownload
            ? [(TabUpload, UpSummaryContent), (TabDownload, DownSummaryContent)]
            : [(TabProjectDetails, ProjectDetailsContent), (TabProjectActivity, ProjectActivityContent), (TabProjectUsers, ProjectUsersContent)];
        foreach (var (thisTab, tabContent) in tabGroup)
        {
            ApplyResourceStyle(thisTab, thisTab == tab ? "ZPTabSelected" : "ZPTabUnselected");
            tabContent.IsVisible = thisTab == tab;
        }
    }

#endregion

#region Radio Buttons And Checkboxes

    /// <summary>
    /// The file or Unity transfer type was clicked.
    /// </summary>
    private void OnRadioWithTextClicked(object sender, EventArgs e)
    {
        if (sender is ZPRadioButton clickedButton)
            ProcessRadioWithTextClicked(clickedButton);
    }

    /// <summary>
    /// An access level was clicked in a share row.
    /// </summary>
    private void OnRadioCheckboxClicked(object sender, EventArgs e)
    {
        if (sender is ZPRadioButton clickedButton)
            ProcessRadioCheckboxClicked(clickedButton);
    }

    /// <summary>
    /// Checks the clicked button and unchecks the others with the same group name.
    /// </summary>
    private void ProcessRadioCheckboxClicked(ZPRadioButton clickedButton)
    {
        foreach (var button in Content.GetVisualTreeDescendants()
                     .OfType<ZPRadioButton>()
                     .Where(button => button != clickedButton && button.GroupName == clickedButton.GroupName)
                     .ToList())
        {
            ApplyResourceStyle(button, "ZPCheckboxUnselected");
            button.Checked = false;
        }

        ApplyResourceStyle(clickedButton, "ZPCheckboxSelected");
        clickedButton.Checked = true;
    }

    /// <summary>
    /// Shows a checkbox with text as checked or unchecked.
    /// </summary>
    private void ProcessCheckboxWithTextClicked(Button checkbox, bool isChecked)
    {
        ApplyResourceStyle(checkbox, isChecked ? "ZPCheckboxWithTextSelected" : "ZPCheckboxWithTextUnselected");
    }

#endregion

#region Entries And Styles

    /// <summary>
    /// An empty entry shows its placeholder style, one with text the plain style.
    /// </summary>
    private void UpdateEntryStyle(Entry entry)
    {
        ApplyResourceStyle(entry, string.IsNullOrEmpty(entry.Text) ? "ZPEntryNoText" : "ZPEntryWithText");
    }

    /// <summary>
    /// Applies a style from the page resources; a missing key leaves the element as it is.
    /// </summary>
    private void ApplyResourceStyle(VisualElement element, string styleKey)
    {
        if (Resources.TryGetValue(styleKey, out var resource) && resource is Style style)
            element.Style = style;
    }

#endregion
}

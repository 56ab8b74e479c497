/*
 * The CompletionBox (001) as the plug-ins' views use it, with its theme, in a window of the
 * headless session: its text box follows the control's Text after focus has come and gone (the
 * value a view model sets back, as a roll back does), and what is typed goes back to Text; a
 * letter typed over the selected text asks for the completions of that letter alone.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using Galtenix.Themes.Controls.CompletionBox;

namespace Galtenix.Tests.Plugins;

public sealed class CompletionBoxTests
{
    [Fact]
    public Task TextBox_FollowsTheControlsText_AfterFocusCameAndWent() => Headless.Run(async () =>
    {
        object? asked = null;
        var box = new CompletionBox { UpdateCompletionListCommand = new RelayCommand<object>(request => asked = request), Text = "5" };
        var other = new TextBox();
        var window = new Window { Styles = { new FluentTheme() } };
        window.Resources.MergedDictionaries.Add(new ResourceInclude(new Uri("avares://Galtenix.Tests/"))
            { Source = new Uri("avares://Galtenix.Themes/Controls/CompletionBox.axaml") });
        window.Content = new StackPanel { Children = { box, other } };
        window.Show();
        var textBox = box.GetVisualDescendants().OfType<TextBox>().Single();
        textBox.Focus();
        other.Focus();

        box.Text = "7";
        await Task.Yield();
        Assert.Equal("7", textBox.Text);
        textBox.Focus();
        textBox.SelectAll();
        window.KeyTextInput("9");
        Assert.Equal("9", box.Text);
        textBox.SelectAll();
        window.KeyTextInput("a");
        Assert.Equal(((object?)null, "a", 1u), asked);
        window.Close();
    });
}

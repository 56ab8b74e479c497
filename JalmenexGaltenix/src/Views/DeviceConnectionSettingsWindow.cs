/*
 * The device connection settings dialog: login, password, IP address and port, and the target the
 * device must report (target id, version, modification). It is filled with the values it is given;
 * its result holds the confirmed values, or null when cancelled.
 */
using Avalonia;
using Avalonia.Controls;
using JalmenexGaltenix.Messages;

namespace JalmenexGaltenix.Views;

/// <summary>
/// The nullable result lets null stand for Cancel, Escape or a closed window, matching the default
/// passed to the base.
/// </summary>
public sealed class DeviceConnectionSettingsWindow : DialogWindow<ShowDeviceConnectionSettingViewResult?>
{
    /// <summary>
    /// The given settings only fill the boxes; OK builds a new result object and leaves this one
    /// untouched.
    /// </summary>
    public DeviceConnectionSettingsWindow(ShowDeviceConnectionSettingViewResult settings) : base("Device connection settings", null)
    {
        var user = new TextBox { Text = settings.User };
        // PasswordChar masks the display only; Text still holds the plain password, and OK copies
        // it into the result.
        var password = new TextBox { Text = settings.Password, PasswordChar = '•' };
        // The watermark shows only while the box is empty and is not a default: an empty box
        // yields an empty string.
        var ipAddress = new TextBox { Text = settings.IpAddress, Watermark = "127.0.0.1" };
        var port = new TextBox { Text = settings.Port };
        var targetId = new TextBox { Text = settings.TargetId };
        var targetVersion = new TextBox { Text = settings.TargetVersion };
        var modification = new TextBox { Text = settings.Modification };

        // The label column is as wide as the longest label, and the boxes get a fixed width of
        // 260.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,260"),
            RowSpacing = 6,
            ColumnSpacing = 12
        };
        // The array order is the on-screen order: entry i goes to grid row i.
        var rows = new (string label, TextBox box)[]
        {
            ("Login", user), ("Password", password), ("IP address", ipAddress), ("Port", port),
            ("Target id", targetId), ("Target version", targetVersion), ("Modification", modification)
        };
        for (var i = 0; i < rows.Length; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var label = new TextBlock { Text = rows[i].label, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            Grid.SetRow(label, i);
            Grid.SetRow(rows[i].box, i);
            Grid.SetColumn(rows[i].box, 1);
            grid.Children.Add(label);
            grid.Children.Add(rows[i].box);
        }

        var body = new StackPanel { Margin = new Thickness(16) };
        body.Children.Add(grid);
        // OK copies every box as typed, with null turned into an empty string, so no field of the
        // result is null; the port stays text.
        body.Children.Add(ButtonRow(
            DialogButton("OK", () => CloseWith(new ShowDeviceConnectionSettingViewResult
            {
                User = user.Text ?? string.Empty,
                Password = password.Text ?? string.Empty,
                IpAddress = ipAddress.Text ?? string.Empty,
                Port = port.Text ?? string.Empty,
                TargetId = targetId.Text ?? string.Empty,
                TargetVersion = targetVersion.Text ?? string.Empty,
                Modification = modification.Text ?? string.Empty
            }), isDefault: true),
            DialogButton("Cancel", () => CloseWith(null), isCancel: true)));
        Content = body;
    }
}

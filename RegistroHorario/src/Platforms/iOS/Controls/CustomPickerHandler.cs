/*
 * iOS picker handler that restyles the native text field MAUI creates: rounded border, clipped
 * content, a bundled dropdown image always shown on the right, no left view, a 16-point Poppins
 * font and 70 percent layer opacity.
 */
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using RegistroHorario.Controls;
using UIKit;

namespace RegistroHorario.Platforms.iOS.Controls;

public class CustomPickerHandler : PickerHandler
{
    public CustomPickerHandler()
    {
        
    }

    protected override MauiPicker CreatePlatformView()
    {
        var newIcon = UIImage.FromBundle("DropdownPicker.png").ImageWithRenderingMode(UIImageRenderingMode.AlwaysOriginal);
        var picker = base.CreatePlatformView();
        picker.AccessibilityLabel = "Picker";
        picker.Text = "";
        picker.BorderStyle = UITextBorderStyle.RoundedRect;
        picker.ClipsToBounds = true;
        picker.LeftViewMode = UITextFieldViewMode.Never;
        // Empty group arrays remove the shortcut buttons iPad shows above the keyboard for this
        // field.
        picker.InputAssistantItem.LeadingBarButtonGroups = new UIBarButtonItemGroup[0];
        picker.InputAssistantItem.TrailingBarButtonGroups = new UIBarButtonItemGroup[0];
        picker.RightViewMode = UITextFieldViewMode.Always;
        picker.RightView = new UIImageView(newIcon);
        picker.Font = UIFont.FromName("Poppins-Regular", 16);
        picker.Layer.Opacity = 0.7f;
        return picker;
    }
}

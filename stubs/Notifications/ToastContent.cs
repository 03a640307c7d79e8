// Stand-in for the toast content builder (Microsoft.Toolkit.Uwp.Notifications), whose package
// needs Windows SDK contracts that no registry serves.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    /// <summary>
    /// Builds a toast's XML from its launch argument, its AdaptiveText children and its app logo.
    /// Unlike the toolkit, this stub writes no child of any other type, and it needs Visual, the
    /// binding and AppLogoOverride all set.
    /// </summary>
    public class ToastContent
    {
        public string Launch { get; set; }

        public ToastVisual Visual { get; set; }

        /// <summary>
        /// Gives the toast's XML.
        /// </summary>
        public string GetContent()
        {
            var binding = Visual.BindingGeneric;
            var logo = binding.AppLogoOverride;
            var toast = new XElement("toast", new XAttribute("launch", Launch),
                new XElement("visual",
                    new XElement("binding", new XAttribute("template", "ToastGeneric"),
                        binding.Children.OfType<AdaptiveText>().Select(i_Text => new XElement("text",
                            i_Text.HintMaxLines == null ? null : new XAttribute("hint-maxLines", i_Text.HintMaxLines),
                            i_Text.Text)),
                        new XElement("image", new XAttribute("placement", "appLogoOverride"),
                            logo.HintCrop == ToastGenericAppLogoCrop.Circle ? new XAttribute("hint-crop", "circle") : null,
                            new XAttribute("src", logo.Source)))));
            return toast.ToString(SaveOptions.DisableFormatting);
        }
    }

    public class ToastVisual
    {
        public ToastBindingGeneric BindingGeneric { get; set; }
    }

    public class ToastBindingGeneric
    {
        public ToastGenericAppLogo AppLogoOverride { get; set; }

        public IList<IToastBindingGenericChild> Children { get; } = new List<IToastBindingGenericChild>();
    }

    /// <summary>
    /// Marks what can be a child of a ToastBindingGeneric.
    /// </summary>
    public interface IToastBindingGenericChild
    {
    }

    public class AdaptiveText : IToastBindingGenericChild
    {
        public string Text { get; set; }

        public int? HintMaxLines { get; set; }
    }

    public class ToastGenericAppLogo
    {
        public string Source { get; set; }

        public ToastGenericAppLogoCrop HintCrop { get; set; }
    }

    public enum ToastGenericAppLogoCrop
    {
        Default,
        Circle
    }
}

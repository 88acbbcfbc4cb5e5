// Stand-in for the UI toolkit's Label, ImageBox and EditableText: widgets that keep their text, image and style.
// Nothing is drawn; UISystem.Describe reports their text (a label's or text field's text, an image box's texture file
// name) and UISystem.TypeText fills the text field in place of the on-screen keyboard.
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.HighLevel.UI
{
	public class Label : Widget
	{
		public string Text { get; set; }
		public UIFont Font { get; set; }
		public UIColor TextColor { get; set; }
		public UIColor BackgroundColor { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; }
		public VerticalAlignment VerticalAlignment { get; set; }
		public LineBreak LineBreak { get; set; }
		public TextTrimming TextTrimming { get; set; }
		public TextShadowSettings TextShadow { get; set; }

		public Label ()
		{
			Text = "";
			TextColor = new UIColor (1, 1, 1, 1);
			VerticalAlignment = VerticalAlignment.Center;
		}
	}

	public class ImageBox : Widget
	{
		public ImageAsset Image { get; set; }
		public ImageRect CropArea { get; set; }
	}

	public class EditableText : Widget
	{
		public string Text { get; set; }
		public string DefaultText { get; set; }
		public UIFont Font { get; set; }
		public UIColor TextColor { get; set; }
		public LineBreak LineBreak { get; set; }

		public EditableText ()
		{
			Text = "";
			DefaultText = "";
			TextColor = new UIColor (1, 1, 1, 1);
		}
	}
}

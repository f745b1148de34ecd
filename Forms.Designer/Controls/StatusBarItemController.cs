/*
 * Drives one status bar slot made of an icon Image and a TextBlock whose parent element holds the
 * slot's tooltip. The constructor captures the current text, tooltip and icon as defaults. SetText
 * and SetIcon show new values and, when isDefault is true, also replace the stored defaults. Clear
 * restores whichever defaults are stored at that point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerix.Studio.Controls
{
	internal class StatusBarItemController
	{
		public StatusBarItemController(Image itemIcon, TextBlock itemTextBlock)
		{
			if (itemIcon == null)
				throw new ArgumentNullException("itemIcon");
			if (itemTextBlock == null)
				throw new ArgumentNullException("itemTextBlock");

			_itemImage = itemIcon;
			_itemTextBlock = itemTextBlock;
			_itemParent = _itemTextBlock.Parent as FrameworkElement;

			_defaultText = itemTextBlock.Text;
			_defaultTooltip = _itemParent.ToolTip;
			_defaultIcon = _itemImage.Source;
		}

		public void SetIcon(ImageSource icon, object iconToolTip, bool isDefault)
		{
			_itemImage.Source = icon;
			// A null icon collapses the image, so the slot shows text only.
			_itemImage.Visibility = icon == null ? Visibility.Collapsed : Visibility.Visible;
			if (_itemParent != null)
				_itemParent.ToolTip = iconToolTip;

			if (isDefault)
			{
				_defaultIcon = icon;
				_defaultTooltip = iconToolTip;
			}
		}

		public void SetText(string text, bool isDefault)
		{
			_itemTextBlock.Text = text;
			// Null or empty text keeps a fixed width of 60. Any other text clears the local width,
			// so the block sizes to its content.
			if (string.IsNullOrEmpty(text))
				_itemTextBlock.Width = 60;
			else
				_itemTextBlock.ClearValue(FrameworkElement.WidthProperty);

			if (isDefault)
				_defaultText = text;
		}

		public string DefaultText { get { return _defaultText; } set { _defaultText = value; } }

		public void Clear()
		{
			SetText(_defaultText, false);
			SetIcon(_defaultIcon, _defaultTooltip, false);
		}

		private Image _itemImage;
		private TextBlock _itemTextBlock;
		private FrameworkElement _itemParent;

		private string _defaultText;
		private object _defaultTooltip;
		private ImageSource _defaultIcon;
	}
}

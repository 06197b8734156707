/*
 * Draws a before-and-after preview of the folder and file layout for a conversion, and raises a
 * click event from its start button. RenderEntry rebuilds both columns on every call. It
 * normalises the extension, fills the path strip above each column through FillPath, then adds
 * indented rows with AddRow; which rows depends on singleFolder, splitOutput and keepBoth. It also
 * sets a one-line status text. CreateGlyph supplies the small marks that both helpers use.
 * Subscribers attach through AddActionHandler and RemoveActionHandler, and OnActionButtonClick
 * invokes whatever delegate chain is current.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace App.Attachments
{
    public sealed partial class ItemDetailsPanel : UserControl
    {
        /// <summary>
        /// Multicast delegate chain behind the start button. It is only ever replaced as a whole,
        /// by the compare-exchange loops below.
        /// </summary>
        private EventHandler actionClicked;

        public ItemDetailsPanel()
        {
            InitializeComponent();
            documentIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, (Brush)FindResource(StringResources.Lookup(2038930696)), true);
            actionIcon.Source = IconFactory.Create(IconName.Play, Brushes.White, true);
            actionButton.Click += OnActionButtonClick;
        }

        public void AddActionHandler(EventHandler handler)
        {
            EventHandler eventHandler = actionClicked;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                // Combines into a new delegate and stores it only if the field still holds the
                // value just read. If another thread changed the field in between, the loop
                // retries with the newer value, so no subscription is lost.
                eventHandler = Interlocked.CompareExchange(ref actionClicked, (EventHandler)Delegate.Combine(eventHandler2, handler), eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveActionHandler(EventHandler handler)
        {
            EventHandler eventHandler = actionClicked;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                // Same retry pattern as AddActionHandler. Removing a handler that was never added
                // leaves the chain unchanged.
                eventHandler = Interlocked.CompareExchange(ref actionClicked, (EventHandler)Delegate.Remove(eventHandler2, handler), eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RenderEntry(bool singleFolder, bool splitOutput, bool keepBoth, string extension)
        {
            // For example, " .PDF " becomes "pdf" for icon lookups and row labels, while the title
            // shows "PDF". A blank or null extension falls back to a looked-up default.
            string text = string.IsNullOrWhiteSpace(extension) ? StringResources.Lookup(2038895520) : extension.Trim().TrimStart('.').ToLowerInvariant();
            titleText.Text = Localizer.FormatText(StringResources.Lookup(2038930736), new object[] { text.ToUpperInvariant() });
            // Clearing first makes repeated calls replace the preview rather than add to it.
            firstPanel.Children.Clear();
            secondPanel.Children.Clear();
            FillPath(firstBorder, new string[] { StringResources.Lookup(2038930773) });
            // The two path strips differ only when singleFolder is set.
            FillPath(secondBorder, new string[] { singleFolder ? StringResources.Lookup(2038930757) : StringResources.Lookup(2038930773) });
            AddRow(firstPanel, StringResources.Lookup(2038930807), 0, RowKind.Folder);
            AddRow(firstPanel, StringResources.Lookup(2038930793), 1, RowKind.File);
            // When output is not split, the nested folder and its file are shown struck through,
            // and the separate-folder layout repeats this on the after side.
            AddRow(firstPanel, StringResources.Lookup(2038930842), 1, RowKind.Folder, !splitOutput);
            AddRow(firstPanel, StringResources.Lookup(2038930833), 2, RowKind.File, !splitOutput);
            string status;
            // Three layouts follow. Separate folders keep the source tree and place the output
            // beside it, with a second output inside the nested folder when split. A single folder
            // without splitting holds one output. With splitting, keepBoth keeps a subfolder
            // structure; otherwise the outputs sit flat in the one folder.
            if (!singleFolder)
            {
                AddRow(secondPanel, StringResources.Lookup(2038930807), 0, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930793), 1, RowKind.File);
                AddRow(secondPanel, StringResources.Lookup(2038930818) + text, 1, RowKind.Output, false, text);
                AddRow(secondPanel, StringResources.Lookup(2038930842), 1, RowKind.Folder, !splitOutput);
                AddRow(secondPanel, StringResources.Lookup(2038930833), 2, RowKind.File, !splitOutput);
                if (splitOutput)
                {
                    AddRow(secondPanel, StringResources.Lookup(2038930875) + text, 2, RowKind.Output, false, text);
                }
                status = Localizer.Translate(splitOutput ? StringResources.Lookup(2038930894) : StringResources.Lookup(2038930864));
            }
            else if (!splitOutput)
            {
                AddRow(secondPanel, StringResources.Lookup(2038907265), 0, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930818) + text, 1, RowKind.Output, false, text);
                status = Localizer.Translate(StringResources.Lookup(2038930931));
            }
            else if (keepBoth)
            {
                AddRow(secondPanel, StringResources.Lookup(2038907265), 0, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930807), 1, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930818) + text, 2, RowKind.Output, false, text);
                AddRow(secondPanel, StringResources.Lookup(2038930842), 2, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930875) + text, 3, RowKind.Output, false, text);
                status = Localizer.Translate(StringResources.Lookup(2038931991));
            }
            else
            {
                AddRow(secondPanel, StringResources.Lookup(2038907265), 0, RowKind.Folder);
                AddRow(secondPanel, StringResources.Lookup(2038930875) + text, 1, RowKind.Output, false, text);
                AddRow(secondPanel, StringResources.Lookup(2038930818) + text, 1, RowKind.Output, false, text);
                status = Localizer.Translate(StringResources.Lookup(2038932026));
            }
            statusText.Text = status;
            statusText.ToolTip = status;
            // Both columns get the same fixed height. With 17-pixel rows, 102 fits exactly six
            // rows, and the largest layout, the keepBoth branch, adds five.
            firstPanel.Height = (secondPanel.Height = 102.0);
            // Limits the status to one line: a font size of 12 with line spacing 1.2 gives 14.4,
            // rounded up to 15. Longer text is cut with an ellipsis, while the tooltip keeps the
            // full wording.
            statusText.Height = Math.Ceiling(statusText.FontSize * statusText.FontFamily.LineSpacing);
            statusText.TextTrimming = TextTrimming.WordEllipsis;
        }

        /// <summary>
        /// Puts a folder icon first, then each part as text, with a separator glyph between parts
        /// but not before the first. RenderEntry always passes one part, so no separator appears
        /// there.
        /// </summary>
        private void FillPath(Border border, string[] parts)
        {
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            stackPanel.Children.Add(new System.Windows.Controls.Image
            {
                Source = IconFactory.Create(IconName.FolderOpen, (Brush)FindResource(StringResources.Lookup(2038907801)), true),
                Width = 14.0,
                Height = 14.0,
                Margin = new Thickness(0.0, 0.0, 6.0, 0.0)
            });
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    stackPanel.Children.Add(CreateGlyph(StringResources.Lookup(2038932001), new Thickness(6.0, 0.0, 6.0, 0.0)));
                }
                stackPanel.Children.Add((UIElement)new TextBlock
                {
                    Text = parts[i],
                    FontSize = 12.0,
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
            border.Child = stackPanel;
        }

        /// <summary>
        /// Builds a small text mark in a looked-up font and brush. It serves as the path separator
        /// and as the folder-row marker.
        /// </summary>
        private TextBlock CreateGlyph(string glyph, Thickness margin)
        {
            return new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily(StringResources.Lookup(2038932054)),
                FontSize = 9.0,
                Foreground = (Brush)FindResource(StringResources.Lookup(2038930696)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = margin
            };
        }

        private void AddRow(Panel panel, string label, int depth, RowKind kind, bool struck = false, string extension = null)
        {
            ImageSource source;
            // Folder rows get a folder icon whose brush changes when struck. Other rows get a
            // file-type icon: from the given extension for output rows, and from a fixed looked-up
            // one for plain files.
            if (kind == RowKind.Folder)
            {
                source = IconFactory.Create(IconName.FolderOpen, (Brush)FindResource(struck ? StringResources.Lookup(2038930696) : StringResources.Lookup(2038907801)), true);
            }
            else
            {
                string iconExtension = (kind == RowKind.Output) ? extension : StringResources.Lookup(2038910180);
                source = FileIcons.GetIcon(iconExtension);
            }
            TextBlock textBlock = new TextBlock
            {
                Text = label,
                FontSize = 12.0,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6.0, 0.0, 0.0, 0.0)
            };
            if (struck)
            {
                textBlock.Foreground = (Brush)FindResource(StringResources.Lookup(2038930696));
                textBlock.TextDecorations = TextDecorations.Strikethrough;
            }
            // Non-folder rows get an empty text block of the same 12-pixel width, so icons line up
            // across row kinds. Struck folders show a different mark than live ones.
            TextBlock glyph = ((kind == RowKind.Folder) ? CreateGlyph(struck ? StringResources.Lookup(2038932001) : StringResources.Lookup(2038932074), new Thickness(0.0)) : new TextBlock());
            glyph.Width = 12.0;
            glyph.TextAlignment = TextAlignment.Center;
            // The indent is depth times 16, so a depth-2 row starts 32 pixels in. Only output rows
            // get a highlight background.
            System.Windows.Controls.Border border = new System.Windows.Controls.Border
            {
                Margin = new Thickness(depth * 16, 0.0, 0.0, 0.0),
                Height = 17.0,
                Padding = new Thickness(6.0, 0.0, 10.0, 0.0),
                CornerRadius = new CornerRadius(4.0),
                Background = ((kind == RowKind.Output) ? ((Brush)FindResource(StringResources.Lookup(2038932067))) : Brushes.Transparent),
                Child = (UIElement)new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { (UIElement)glyph, (UIElement)new System.Windows.Controls.Image
                {
                    Source = source,
                    Width = 14.0,
                    Height = 14.0,
                    Opacity = (struck ? 0.4 : 1.0)
                }, (UIElement)textBlock }
                }
            };
            panel.Children.Add(border);
        }

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // With no subscribers the click does nothing; otherwise the panel itself is passed as
            // the sender.
            actionClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Builds in code a fixed-width WPF window that shows an internet URL in a read-only box, with
 * buttons to open it, copy it to the clipboard, rerun a supplied action and close the window.
 * DialogContext holds the URL, the action, the error-text transform and the window; DialogControls
 * holds the text box and the status line and handles the open and retry clicks. Exceptions from
 * those two handlers are passed through the transform and shown in the status line, which stays
 * collapsed until the first failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public sealed partial class MessageDialog : Window
{
    public MessageDialog(Window owner, string internetUrl, string message, Action requestInternetActionCallback, Func<string, string> localizeInternetErrorMessage)
    {
        StackPanel stackPanel;
        DialogControls controls;
        // The click handlers below read their state from these holders, which is why both are
        // filled before any button is wired.
        DialogContext context = new DialogContext();
        context.Text = internetUrl;
        context.OnConfirm = requestInternetActionCallback;
        context.Transform = localizeInternetErrorMessage;
        context.Dialog = this;
        controls = new DialogControls();
        controls.Context = context;
        Owner = owner;
        base.Title = Localizer.Translate(StringResources.Lookup(2038762685));
        base.Width = 560.0;
        // Width stays at 560 while height follows the content, so the window grows when the status
        // line becomes visible.
        base.SizeToContent = SizeToContent.Height;
        base.ResizeMode = ResizeMode.NoResize;
        // Without an owner there is nothing to centre on, so the window is centred on the screen.
        base.WindowStartupLocation = ((owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner);
        base.ShowInTaskbar = false;
        // Resource references, unlike a one-time lookup, follow later changes to those resources.
        SetResourceReference(BackgroundProperty, StringResources.Lookup(2038762656));
        SetResourceReference(ForegroundProperty, StringResources.Lookup(2038907557));
        stackPanel = new StackPanel
        {
            Margin = new Thickness(20.0)
        };
        stackPanel.Children.Add(new TextBlock
        {
            Text = Localizer.Translate(StringResources.Lookup(2038762702)),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 0.0, 0.0, 14.0)
        });
        stackPanel.Children.Add(Header(Localizer.Translate(StringResources.Lookup(2038762741))));
        // The box is read-only and capped at 90 units with a scroll bar, so a long URL can be
        // selected and copied without resizing the window.
        controls.InputBox = new TextBox
        {
            Text = controls.Context.Text,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 90.0,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0.0, 4.0, 0.0, 6.0)
        };
        stackPanel.Children.Add(controls.InputBox);
        Button closeButton;
        Button openLinkButton = Button(Localizer.Translate(StringResources.Lookup(2038762776)), isPrimary: false);
        openLinkButton.Click += controls.OnOpenLinkClick;
        stackPanel.Children.Add(openLinkButton);
        stackPanel.Children.Add(Header(Localizer.Translate(StringResources.Lookup(2038762814))));
        // The foreground falls back to gray when the resource is missing.
        stackPanel.Children.Add(new TextBlock
        {
            Text = message,
            Foreground = (Brush)(TryFindResource(StringResources.Lookup(2038929005)) ?? Brushes.Gray),
            Margin = new Thickness(0.0, 4.0, 0.0, 6.0),
            TextWrapping = TextWrapping.Wrap
        });
        Button infoButton = Button(Localizer.Translate(StringResources.Lookup(2038762789)), isPrimary: false);
        // Copies the URL, or an empty string when it is null.
        infoButton.Click += controls.Context.OnInfoClick;
        stackPanel.Children.Add(infoButton);
        stackPanel.Children.Add(Header(Localizer.Translate(StringResources.Lookup(2038762823))));
        controls.StatusText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
            Visibility = Visibility.Collapsed
        };
        // Retry is the only primary button, and it is styled from a resource when one is found.
        Button retryButton = Button(Localizer.Translate(StringResources.Lookup(2038762617)), isPrimary: true);
        retryButton.Click += controls.OnRetryClick;
        stackPanel.Children.Add(retryButton);
        // Added after the retry button so that failures appear directly beneath it.
        stackPanel.Children.Add(controls.StatusText);
        closeButton = Button(Localizer.Translate(StringResources.Lookup(2038763343)), isPrimary: false);
        closeButton.HorizontalAlignment = HorizontalAlignment.Right;
        closeButton.Margin = new Thickness(0.0, 14.0, 0.0, 0.0);
        closeButton.Click += controls.Context.OnCloseClick;
        stackPanel.Children.Add(closeButton);
        base.Content = stackPanel;
    }

    private static TextBlock Header(string text)
    {
        return new TextBlock
        {
            Text = text,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
        };
    }

    private Button Button(string text, bool isPrimary)
    {
        Button button = new Button
        {
            Content = text,
            MinWidth = 120.0,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0.0, 2.0, 0.0, 0.0)
        };
        // A missing resource, or one that is not a Style, leaves the default button look.
        if (isPrimary && TryFindResource(StringResources.Lookup(2038762578)) is Style style)
        {
            button.Style = style;
        }
        return button;
    }

    private sealed partial class DialogContext
    {
        public string Text;

        public Action OnConfirm;

        public MessageDialog Dialog;

        public Func<string, string> Transform;

        public DialogContext()
        {
        }

        internal void OnInfoClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Text ?? string.Empty);
        }

        internal void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Dialog.Close();
        }
    }

    private sealed partial class DialogControls
    {
        public TextBox InputBox;

        public TextBlock StatusText;

        public DialogContext Context;

        public DialogControls()
        {
        }

        internal void OnOpenLinkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The URL goes to Process.Start, and any exception it throws is shown in the
                // status line rather than raised.
                System.Diagnostics.Process.Start(Context.Text);
            }
            catch (Exception ex)
            {
                ShowStatus(Context.Transform(ex.Message));
            }
        }

        /// <summary>
        /// Runs the internet action again; the dialog closes when it succeeds and shows the
        /// translated error when it does not.
        /// </summary>
        internal void OnRetryClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Context.OnConfirm();
                // In WPF, setting DialogResult closes a window shown with ShowDialog. On a window
                // not shown modally it throws InvalidOperationException, which the catch below
                // reports as a status message.
                Context.Dialog.DialogResult = true;
            }
            catch (Exception ex)
            {
                ShowStatus(Context.Transform(ex.Message));
            }
        }

        private void ShowStatus(string text)
        {
            // The line becomes visible on first use, and later failures overwrite the previous
            // text.
            StatusText.Text = text;
            StatusText.Visibility = Visibility.Visible;
        }
    }
}

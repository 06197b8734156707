/*
 * Keeps an ordered, duplicate-free list of output formats taken from a fixed set of choices. The
 * formats appear as removable chips above a search box that offers only the choices not yet
 * picked. Add, Remove, Move and MoveTo each edit the picked list, rebuild everything in Fill, then
 * raise Changed; Show loads both lists without raising it. Names compare case-insensitively. Chips
 * reorder by Ctrl+arrow keys or by dragging one chip onto another, or onto empty panel space to
 * send it to the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;

namespace ObroTra.UIComponents;

public class FormatChips : System.Windows.Controls.StackPanel
{
  /// <summary>
  /// The transparent background makes the gaps between chips hit-testable, so a drop there reaches
  /// the panel handler and appends at the end.
  /// </summary>
  private readonly System.Windows.Controls.WrapPanel chips = new System.Windows.Controls.WrapPanel { Background = Brushes.Transparent, AllowDrop = true };
  private readonly SearchComboBox add = new SearchComboBox { HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 220 };

  private readonly System.Windows.Controls.TextBlock full = new System.Windows.Controls.TextBlock
  {
    TextWrapping = TextWrapping.Wrap,
    Margin = new Thickness(0, 6, 0, 0),
    Visibility = Visibility.Collapsed
  };

  private List<string> picked = new List<string>();
  private List<string> choices = new List<string>();
  /// <summary>
  /// True while Fill rebuilds the box's items, so the SelectionChanged those edits raise is not
  /// taken as a user pick.
  /// </summary>
  private bool filling;
  /// <summary>
  /// The name is unique to this instance, and Dragging and Dropped accept only data stored under
  /// it, so drags from any other control are refused.
  /// </summary>
  private readonly string dragId = "obrotra-format/" + Guid.NewGuid().ToString("N");
  private Point pressedAt;
  private string pressed;

  /// <summary>
  /// The default means no limit. Add refuses to go past it, and Fill disables the box and shows the
  /// notice once it is reached. Show does not apply it.
  /// </summary>
  public int Max { get; set; } = int.MaxValue;

  public FormatChips()
  {
    Children.Add(chips);
    add.Tag = Localizer.Translate(FP.add);
    AutomationProperties.SetName(add, Localizer.Translate(FP.add));
    add.ItemTemplate = TryFindResource("ChipOption") as DataTemplate;
    add.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(AddPicked);
    Children.Add(add);
    full.Style = TryFindResource("TierNotice") as Style;
    Children.Add(full);
    // Events on the bare panel pass no chip and no target, so no mark is drawn and a drop moves
    // the chip to the end.
    chips.DragOver += (s, e) => Dragging(e, null);
    chips.Drop += (s, e) => Dropped(e, null, false);
  }

  public event EventHandler Changed;

  public IReadOnlyList<string> Formats => picked.AsReadOnly();

  public void Show(IEnumerable<string> formats, IEnumerable<string> available)
  {
    choices = available.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    // Each requested name takes its spelling from choices, and unknown names and repeats are
    // dropped. For example, formats [pdf, PDF, xyz] with choices [PDF, Docx] give [PDF].
    picked = formats.Select(f => choices.FirstOrDefault(c => string.Equals(c, f, StringComparison.OrdinalIgnoreCase)))
      .Where(f => f != null).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    Fill();
  }

  internal IEnumerable<string> Addable => add.Items.Cast<string>();

  private void Fill(string focus = null)
  {
    filling = true;
    chips.Children.Clear();
    foreach (string f in picked)
    {
      chips.Children.Add(Chip(f));
    }

    add.Items.Clear();
    foreach (string f in choices.Where(c => !picked.Contains(c, StringComparer.OrdinalIgnoreCase))
      .OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
    {
      add.Items.Add(f);
    }

    add.SelectedIndex = -1;
    bool open = picked.Count < Max;
    // The box is disabled both at the limit and when every choice is already picked.
    add.IsEnabled = open && add.Items.Count > 0;
    add.Margin = new Thickness(0, picked.Count > 0 ? 2 : 0, 0, 0);
    full.Text = open ? string.Empty : Localizer.FormatText(FP.full, new object[] { Max });
    full.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
    filling = false;
    if (focus != null)
    {
      // Focus is queued so it runs after the current input handler returns, once the new chips are
      // in the panel. The chip is matched by its Tag.
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
      {
        chips.Children.OfType<FrameworkElement>()
          .FirstOrDefault(c => string.Equals(c.Tag as string, focus, StringComparison.OrdinalIgnoreCase))?.Focus();
      }));
    }
  }

  private void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);

  /// <summary>
  /// Returns false and changes nothing for a name outside the choices, one already picked, or when
  /// the limit is reached. Otherwise it appends the choice's own spelling.
  /// </summary>
  internal bool Add(string format)
  {
    string f = choices.FirstOrDefault(c => string.Equals(c, format, StringComparison.OrdinalIgnoreCase));
    if (f == null || picked.Contains(f, StringComparer.OrdinalIgnoreCase) || picked.Count >= Max)
    {
      return false;
    }

    picked.Add(f);
    Fill();
    RaiseChanged();
    return true;
  }

  internal void Remove(string format, bool keepFocus = false)
  {
    int i = picked.FindIndex(f => string.Equals(f, format, StringComparison.OrdinalIgnoreCase));
    if (i < 0)
    {
      return;
    }

    picked.RemoveAt(i);
    // With keepFocus, focus goes to the chip that took the removed one's place, or to the new last
    // chip. For example, removing B from [A, B, C] focuses C, and removing C focuses B.
    Fill(keepFocus ? i < picked.Count ? picked[i] : i > 0 ? picked[i - 1] : string.Empty : null);
    RaiseChanged();
  }

  internal void Move(string format, int by, bool keepFocus = false)
  {
    int i = picked.FindIndex(f => string.Equals(f, format, StringComparison.OrdinalIgnoreCase));
    // Clamping makes moving the first chip left or the last chip right a no-op with no event. For
    // example, in [A, B, C], Move(C, 1) gives to = 2 = i.
    int to = Math.Max(0, Math.Min(picked.Count - 1, i + by));
    if (i < 0 || to == i)
    {
      return;
    }

    picked.RemoveAt(i);
    picked.Insert(to, format);
    Fill(keepFocus ? format : null);
    RaiseChanged();
  }

  internal void MoveTo(string format, string target, bool after)
  {
    int i = picked.FindIndex(f => string.Equals(f, format, StringComparison.OrdinalIgnoreCase));
    if (i < 0 || string.Equals(format, target, StringComparison.OrdinalIgnoreCase))
    {
      return;
    }

    List<string> was = picked.ToList();
    string f = picked[i];
    picked.RemoveAt(i);
    // The index is looked up after the dragged item is removed, so the shift is already accounted
    // for. For example, in [A, B, C], MoveTo(A, C, after: true) removes A to get [B, C], finds C
    // at 1, adds one for after to get 2, and yields [B, C, A].
    int at = target == null ? picked.Count : picked.FindIndex(t => string.Equals(t, target, StringComparison.OrdinalIgnoreCase));
    if (at < 0)
    {
      at = picked.Count;
    }
    else if (target != null && after)
    {
      at++;
    }

    picked.Insert(at, f);
    // A drop that leaves the order unchanged, such as A dropped before B in [A, B, C], skips the
    // rebuild and the event.
    if (picked.SequenceEqual(was))
    {
      return;
    }

    Fill();
    RaiseChanged();
  }

  private void AddPicked(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
  {
    string pick = add.SelectedItem as string;
    if (filling || pick == null)
    {
      return;
    }

    // Posted for later so picked and the box's items are rebuilt after the box finishes its own
    // selection change, not inside it.
    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => Add(pick)));
  }

  private FrameworkElement Chip(string format)
  {
    Color c = FileIcons.GetColor(format);
    System.Windows.Controls.Button remove = new System.Windows.Controls.Button
    {
      Style = TryFindResource("ChromelessButton") as Style,
      Width = 22,
      Height = 22,
      Padding = new Thickness(0),
      Margin = new Thickness(4, 0, 0, 0),
      Focusable = false,
      ToolTip = Localizer.FormatText(FP.remove, new object[] { format }),
      Content = new System.Windows.Controls.TextBlock
      {
        Text = "✕",
        FontFamily = TryFindResource("IconGlyph") as FontFamily,
        FontSize = 9,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Center
      }
    };
    AutomationProperties.SetName(remove, Localizer.FormatText(FP.remove, new object[] { format }));
    remove.Click += (a, b) => Remove(format);
    Brush accent = TryFindResource("AccentBrush") as Brush ?? Brushes.RoyalBlue;
    // Marks are hidden until a drag hovers over the chip. Dragging and ClearMarks find them as the
    // Grid's Rectangle children, before then behind, so the Grid's child order must stay row,
    // before, behind.
    System.Windows.Shapes.Rectangle before = new System.Windows.Shapes.Rectangle
    {
      Width = 3,
      Fill = accent,
      HorizontalAlignment = HorizontalAlignment.Left,
      RadiusX = 1.5,
      RadiusY = 1.5,
      Visibility = Visibility.Hidden
    };
    System.Windows.Shapes.Rectangle behind = new System.Windows.Shapes.Rectangle
    {
      Width = 3,
      Fill = accent,
      HorizontalAlignment = HorizontalAlignment.Right,
      RadiusX = 1.5,
      RadiusY = 1.5,
      Visibility = Visibility.Hidden
    };
    System.Windows.Controls.StackPanel row = new System.Windows.Controls.StackPanel
    {
      Orientation = System.Windows.Controls.Orientation.Horizontal,
      Margin = new Thickness(8, 0, 2, 0),
      Children =
      {
        new System.Windows.Controls.Image { Source = FileIcons.GetIcon(format), Width = 16, Height = 16, VerticalAlignment = VerticalAlignment.Center },
        new System.Windows.Controls.TextBlock { Text = format, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center },
        remove
      }
    };
    System.Windows.Controls.Border chip = new System.Windows.Controls.Border
    {
      Tag = format,
      CornerRadius = new CornerRadius(14),
      Background = new SolidColorBrush(Color.FromArgb(36, c.R, c.G, c.B)),
      BorderBrush = Brushes.Transparent,
      BorderThickness = new Thickness(1.5),
      Padding = new Thickness(0, 2, 2, 2),
      Margin = new Thickness(0, 0, 6, 6),
      MinHeight = 30,
      Focusable = true,
      FocusVisualStyle = null,
      AllowDrop = true,
      Cursor = Cursors.SizeAll,
      ToolTip = Localizer.Translate(FP.drag),
      Child = new System.Windows.Controls.Grid { Children = { row, before, behind } }
    };
    KeyboardNavigation.SetIsTabStop(chip, true);
    AutomationProperties.SetName(chip, format);
    AutomationProperties.SetHelpText(chip, Localizer.Translate(FP.drag));
    chip.GotKeyboardFocus += (a, b) => chip.BorderBrush = accent;
    chip.LostKeyboardFocus += (a, b) => chip.BorderBrush = Brushes.Transparent;
    chip.MouseLeftButtonDown += (a, b) => chip.Focus();
    // Ctrl+arrow moves toward that visual side, so under right-to-left flow Left means a later
    // index. Other keys return before Handled is set.
    chip.KeyDown += delegate (object a, KeyEventArgs b)
    {
      bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
      if (b.Key == Key.Delete || b.Key == Key.Back)
      {
        Remove(format, true);
      }
      else if (control && b.Key == Key.Left)
      {
        Move(format, FlowDirection == FlowDirection.RightToLeft ? 1 : -1, true);
      }
      else if (control && b.Key == Key.Right)
      {
        Move(format, FlowDirection == FlowDirection.RightToLeft ? -1 : 1, true);
      }
      else
      {
        return;
      }

      b.Handled = true;
    };
    chip.PreviewMouseLeftButtonDown += (a, b) =>
    {
      pressed = format;
      pressedAt = b.GetPosition(this);
    };
    chip.PreviewMouseLeftButtonUp += (a, b) => pressed = null;
    // The drag starts only once the pointer has moved the system minimum drag distance on either
    // axis, so plain clicks still focus the chip or reach its remove button.
    chip.PreviewMouseMove += (a, b) =>
    {
      if (pressed != format || b.LeftButton != MouseButtonState.Pressed)
      {
        return;
      }

      Vector moved = b.GetPosition(this) - pressedAt;
      if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
          Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
      {
        return;
      }

      // pressed is cleared so one press starts only one drag. DoDragDrop blocks until the drop
      // ends, so the finally block restores the chip's opacity and clears any marks left showing.
      pressed = null;
      chip.Opacity = 0.5;
      try
      {
        DragDrop.DoDragDrop(chip, new DataObject(dragId, format), DragDropEffects.Move);
      }
      finally
      {
        chip.Opacity = 1;
        ClearMarks();
      }
    };
    chip.DragOver += (a, b) => Dragging(b, chip);
    chip.DragLeave += delegate (object a, DragEventArgs b)
    {
      behind.Visibility = before.Visibility = Visibility.Hidden;
    };
    // after is true on the chip's trailing half. For example, with width 100 and X = 70, after is
    // true and the item lands behind this chip; right-to-left, X is already measured from the
    // chip's right edge.
    chip.Drop += (a, b) => Dropped(b, format, b.GetPosition(chip).X > chip.ActualWidth / 2);
    return chip;
  }

  private void Dragging(DragEventArgs e, System.Windows.Controls.Border chip)
  {
    // Handling a chip's DragOver stops it bubbling to the panel's handler, which would clear the
    // mark just drawn.
    e.Handled = true;
    if (!e.Data.GetDataPresent(dragId))
    {
      e.Effects = DragDropEffects.None;
      return;
    }

    e.Effects = DragDropEffects.Move;
    ClearMarks();
    if (chip == null)
    {
      return;
    }

    List<System.Windows.Shapes.Rectangle> marks = ((System.Windows.Controls.Grid)chip.Child).Children.OfType<System.Windows.Shapes.Rectangle>().ToList();
    bool after = e.GetPosition(chip).X > chip.ActualWidth / 2;
    marks[after ? 1 : 0].Visibility = Visibility.Visible;
  }

  private void Dropped(DragEventArgs e, string target, bool after)
  {
    e.Handled = true;
    ClearMarks();
    if (e.Data.GetData(dragId) is string dragged)
    {
      MoveTo(dragged, target, after);
    }
  }

  private void ClearMarks()
  {
    foreach (System.Windows.Shapes.Rectangle mark in chips.Children.OfType<System.Windows.Controls.Border>()
      .SelectMany(c => ((System.Windows.Controls.Grid)c.Child).Children.OfType<System.Windows.Shapes.Rectangle>()))
    {
      mark.Visibility = Visibility.Hidden;
    }
  }
}

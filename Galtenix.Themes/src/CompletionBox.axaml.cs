/*
 * CompletionBox: a text box with a completion popup. Typing "." or "(", a word character, or
 * Ctrl+Space runs UpdateCompletionListCommand with (Parameter, text, caret), which refills
 * Completions; a non-empty list opens the popup under the caret. Enter inserts the selected item,
 * Tab replaces the word with it, Esc closes the list, arrows/Home/End move through it and a click
 * completes. Its look is the ControlTheme of CompletionBox.axaml (PART_TextBox, PART_Popup,
 * PART_ListBox).
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Metadata;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Windows.Input;

namespace Galtenix.Themes.Controls.CompletionBox;

/// <summary>
/// Hosts a PART_TextBox, PART_Popup and PART_ListBox taken from the template. While the inner text
/// box has focus, its key and text-input handlers and the popup and list events are attached. On
/// focus loss they are detached, and the box's text is set back to the Text property.
/// </summary>
public class CompletionBox : TemplatedControl
{
    /// <summary>
    /// Direct property whose getter and setter go straight to _completions. The command refills
    /// this collection in place or replaces it, and every completion path clears it.
    /// </summary>
    public static readonly DirectProperty<CompletionBox, ObservableCollection<CompletionItemData>> CompletionsProperty =
        AvaloniaProperty.RegisterDirect<CompletionBox, ObservableCollection<CompletionItemData>>(
            nameof(Completions),
            (CompletionBox completionBox) => completionBox.Completions,
            (CompletionBox completionBox, ObservableCollection<CompletionItemData> completions) => completionBox.Completions = completions);

    public ObservableCollection<CompletionItemData> Completions
    {
        get => _completions;
        set => SetAndRaise(CompletionsProperty, ref _completions, value);
    }
    /// <summary>
    /// Direct property backing the text shown in the inner box. It is copied into the box when the
    /// box gains focus and copied back over the box's text when it loses focus.
    /// </summary>
    public static readonly DirectProperty<CompletionBox, string> TextProperty = AvaloniaProperty.RegisterDirect<CompletionBox, string>(
        nameof(Text),
        (CompletionBox completionBox) => completionBox.Text,
        (CompletionBox completionBox, string completeLabel) => completionBox.Text = completeLabel);
    public string Text
    {
        get => _text;
        set => SetAndRaise(TextProperty, ref _text, value);
    }
    /// <summary>
    /// The command gets CanExecute and then Execute with one tuple of (Parameter, text, caret as
    /// uint), so its handler must accept that exact tuple shape.
    /// </summary>
    public static readonly StyledProperty<ICommand> UpdateCompletionListCommandProperty =
        AvaloniaProperty.Register<CompletionBox, ICommand>(nameof(UpdateCompletionListCommand));
    public required ICommand UpdateCompletionListCommand
    {
        get => GetValue(UpdateCompletionListCommandProperty);
        set => SetValue(UpdateCompletionListCommandProperty, value);
    }
    
    /// <summary>
    /// Opaque value forwarded as the first tuple item to UpdateCompletionListCommand; this class
    /// never reads it otherwise.
    /// </summary>
    public static readonly StyledProperty<object?> ParameterProperty = AvaloniaProperty.Register<CompletionBox, object?>(nameof(Parameter));
    public object? Parameter
    {
        get => GetValue(ParameterProperty);
        set => SetValue(ParameterProperty, value);
    }
    
    private ObservableCollection<CompletionItemData> _completions = new();
    private ListBox _completionListBox;
    private TextBox _textEditBox;
    private Popup _completionPopup;
    private string _text;
    /// <summary>
    /// Word start recorded when the popup opens and reset to null when it closes. Caret moves are
    /// compared against it to tell whether the caret is still in the same word.
    /// </summary>
    private int? _startOffset;
    
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // Each template part is required; a template missing any of the three names fails here
        // rather than later with a null reference.
        _textEditBox = e.NameScope.Find<TextBox>("PART_TextBox") ?? throw new InvalidOperationException();
        _completionPopup = e.NameScope.Find<Popup>("PART_Popup") ?? throw new InvalidOperationException();
        _completionListBox = e.NameScope.Find<ListBox>("PART_ListBox") ?? throw new InvalidOperationException();
        _textEditBox.GotFocus += OnTextBoxGotFocus;
        _textEditBox.Focus();
    }
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Focusing and selecting all on load means the first typed character replaces the initial
        // text.
        _textEditBox.Focus();
        _textEditBox.SelectAll();
    }
    private void OnTextBoxGotFocus(object? sender, FocusChangedEventArgs e)
    {
        // Tunnel routing lets these handlers see keys and text before the TextBox acts on them, so
        // Enter, Tab and arrows can be taken over while the list is open.
        _textEditBox.AddHandler(InputElement.KeyDownEvent, OnTextBoxKeyDown, RoutingStrategies.Tunnel);
        _textEditBox.AddHandler(InputElement.TextInputEvent, OnTextBoxTextInput, RoutingStrategies.Tunnel);
        _textEditBox.Text = Text;
        _textEditBox.LostFocus += OnTextBoxLostFocus;
        _textEditBox.PropertyChanged += OnTextBoxPropertyChanged;
        _completionPopup.Opened += OnOpenedCompletionPopup;
        _completionPopup.Closed += OnClosedCompletionPopup;
        _completionListBox.Loaded += OnLoaded;
        _completionListBox.Unloaded += OnUnloaded;
        _textEditBox.GotFocus -= OnTextBoxGotFocus;
    }
    private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        // The list survives focus loss while the pointer is over the popup or list, so a click on
        // an item can still complete it.
        if (!_completionPopup.IsPointerOver && !_completionListBox.IsPointerOver) Completions.Clear();
        _textEditBox.Text = Text;
        
        _textEditBox.RemoveHandler(InputElement.KeyDownEvent, OnTextBoxKeyDown);
        _textEditBox.RemoveHandler(InputElement.TextInputEvent, OnTextBoxTextInput);
        _textEditBox.LostFocus -= OnTextBoxLostFocus;
        _textEditBox.PropertyChanged -= OnTextBoxPropertyChanged;
        _completionPopup.Opened -= OnOpenedCompletionPopup;
        _completionPopup.Closed -= OnClosedCompletionPopup;
        _completionListBox.Loaded -= OnLoaded;
        _completionListBox.Unloaded -= OnUnloaded;
        _textEditBox.GotFocus += OnTextBoxGotFocus;
    }
    private void OnTextBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only caret moves matter here. They refresh the list while the popup is open and the
        // caret stays in the word it opened on.
        if (e.Property != TextBox.CaretIndexProperty || _textEditBox.Text is null) return;
        
        if (e.NewValue is not int caretPosition) return;
        if (_completionPopup.IsOpen == false) return;
        
        var wordInfo = GetWordInfoBy(caretPosition, _textEditBox.Text);
        
        // For example, the popup opens on "foo.b" with the word start at 4. Typing "a" moves the
        // caret to 6, the start is still 4 and the list is requeried. Moving the caret before the
        // "." gives a different start, so the list is cleared.
        if (_startOffset == wordInfo.startWordPosition && wordInfo.isSuccess)
            ExecuteCompletionCommand(_textEditBox.Text, (uint)caretPosition);
        else
            Completions.Clear();
    }
    private void OnTextBoxTextInput(object? sender, TextInputEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(e.Text)) return;
        
        // The TextInput handler runs before the TextBox applies the input, so the text and caret
        // are built ahead of time here: the input replaces the selected text. The new caret is one
        // past the selection's start, which assumes a single typed character.
        var selectionStart = Math.Min(_textEditBox.SelectionStart, _textEditBox.SelectionEnd);
        var allText = (_textEditBox.Text ?? string.Empty).Remove(selectionStart, Math.Abs(_textEditBox.SelectionEnd - _textEditBox.SelectionStart)).Insert(selectionStart, e.Text);
        var newCaretPosition = selectionStart + 1;
        
        // Only the last input character is tested: "." or "(" always queries, and any other
        // character queries only when it starts or continues a word.
        if (IsTriggerCharacter(e.Text.Last()) || IsInputCharacterEnteredInWord(newCaretPosition, allText, e.Text.Last()))
            ExecuteCompletionCommand(allText, (uint)newCaretPosition);
    }
    private void OnOpenedCompletionPopup(object? sender, EventArgs e)
    {
        var text = _textEditBox.Text ?? string.Empty;
        
        // The word start is taken before positioning, so later caret moves can tell whether the
        // caret left this word.
        _startOffset = GetWordInfoBy(_textEditBox.CaretIndex, text).startWordPosition;
        // The text is laid out again with the box's font to find the caret rectangle, and the
        // popup is anchored at that rectangle's bottom-left.
        var placement = new TextLayout(
            text,
            new Typeface(_textEditBox.FontFamily, _textEditBox.FontStyle, _textEditBox.FontWeight, FontStretch.Normal),
            _textEditBox.FontSize,
            _textEditBox.Foreground).HitTestTextPosition(_textEditBox.CaretIndex);
        // The caret x is shifted by the inner ScrollViewer's horizontal offset so a scrolled box
        // places the popup at the visible caret; no ScrollViewer gives 0.
        if (_textEditBox.TranslatePoint(new Point((placement.Left - _textEditBox.FindDescendantOfType<ScrollViewer>()?.Offset.X) ?? 0, placement.Bottom), _textEditBox) is not {} pos) return;
        pos += new Point(_textEditBox.BorderThickness.Left + _textEditBox.Padding.Left, _textEditBox.BorderThickness.Top + _textEditBox.Padding.Top);
        
        // Clamping to the box's desired width keeps the popup from starting past the box's right
        // edge for long text.
        _completionPopup.HorizontalOffset = Math.Min(pos.X, _textEditBox.DesiredSize.Width);
        _completionPopup.VerticalOffset = pos.Y;
    }

    private void OnClosedCompletionPopup(object? sender, EventArgs e)
    {
        _startOffset = null;
    }
    private void OnTextBoxKeyDown(object? sender, KeyEventArgs e)
    {
        // While the popup is open, navigation keys move the selection and are marked handled, so
        // the caret does not move. The cases below may override this.
        if (_completionPopup.IsOpen == true) e.Handled = HandledNavigationCompletionItemsKey(e.Key);
        
        switch (e.Key)
        {
            case Key.Enter:
                if (_textEditBox.Text is not null && _completionPopup.IsOpen == true)
                {
                    // With no selected item the break leaves Handled as navigation set it (false
                    // for Enter), so the TextBox still gets the key.
                    if (_completionListBox.SelectedItem is not CompletionItemData completion) break;
                    CompleteByInsert(completion, _textEditBox.Text);
                    e.Handled = true;
                }
                break;
            case Key.Tab:
                if (_textEditBox.Text is not null && _completionPopup.IsOpen == true)
                {
                    if (_completionListBox.SelectedItem is not CompletionItemData completion) break;
                    CompleteByReplace(completion, _textEditBox.Text);
                    e.Handled = true;
                }
                break;
            case Key.Escape:
                // Escape is consumed even when the popup is closed.
                Completions.Clear();
                e.Handled = true;
                break;
            case Key.Right:
                // Right is consumed only when the caret is already at the end of the text, and
                // Left only at position 0.
                if (_textEditBox.Text is not null)
                    e.Handled = _textEditBox.CaretIndex == _textEditBox.Text.Length;
                break;
            case Key.Left:
                if (_textEditBox.Text is not null)
                    e.Handled = _textEditBox.CaretIndex == 0;
                break;
            case Key.Space:
                if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    ExecuteCompletionCommand(_textEditBox.Text ?? string.Empty, (uint)_textEditBox.CaretIndex);
                    e.Handled = true;
                }
                break;
        }
        
        // Forwards the inner box's key event to this control's own key handling as well.
        base.OnKeyDown(e);
    }
    /// <summary>
    /// Runs each time the list is loaded. Selecting index 0 means Enter or Tab completes the first
    /// item without any arrow press.
    /// </summary>
    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Tunnel routing lets the click be handled before the ListBoxItem processes it.
        _completionListBox.AddHandler(InputElement.PointerPressedEvent, OnListBoxPointerPressed, RoutingStrategies.Tunnel);
        _completionListBox.SelectedIndex = 0;
    }
    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        _completionListBox.RemoveHandler(InputElement.PointerPressedEvent, OnListBoxPointerPressed);
    }
    private void OnListBoxPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Any press that is not a left-button press is ignored.
        if (e.Properties is { IsLeftButtonPressed: false }) return;
        if (_textEditBox.Text is null) return;
        // The clicked element is walked up to its ListBoxItem, whose DataContext must be a
        // CompletionItemData; clicks on scrollbars or empty space find none and do nothing.
        if (e.Source is not Control control
         || control.FindAncestorOfType<ListBoxItem>() is not { DataContext: CompletionItemData completion }) return;
        
        _completionListBox.SelectedItem = completion;
        
        CompleteByInsert(completion, _textEditBox.Text);
        e.Handled = true;
    }
    private void ExecuteCompletionCommand(string text, uint position)
    {
        if (UpdateCompletionListCommand.CanExecute((Parameter, text, position)) == true)
            UpdateCompletionListCommand.Execute((Parameter, text, position));
    }
    private bool HandledNavigationCompletionItemsKey(Key key)
    {
        // With no items the key is left alone, which also avoids the modulo by zero below.
        if (_completionListBox.Items.Count == 0) return false;
        
        // Down wraps: with 3 items, index 2 goes to 0, and no selection (-1) goes to 0. Up with no
        // selection goes to 0 and from 0 goes to the last item. Any other key maps to -1 and is
        // not handled.
        var index = key switch
        {
            Key.Down => (_completionListBox.SelectedIndex + 1) % _completionListBox.Items.Count,
            Key.Up => _completionListBox.SelectedItem is null ? 0 : _completionListBox.SelectedIndex == 0 ? _completionListBox.Items.Count - 1 : _completionListBox.SelectedIndex - 1,
            Key.Home => 0,
            Key.End => _completionListBox.Items.Count - 1,
            _ => -1
        };
        
        if (index < 0) return false;
        
        _completionListBox.SelectedIndex = index;
        _completionListBox.ScrollIntoView(index);
        
        return true;
    }
    /// <summary>
    /// Enter and click path. It prefers the edit's InsertRange and falls back to Range, using only
    /// Character offsets, since the box holds one line. For example, a Range of 4..6 on "foo.ba"
    /// with Name "bar" gives "foo.bar" with the caret at 7.
    /// </summary>
    private void CompleteByInsert(CompletionItemData completion, string allInputText)
    {
        if(completion.TextEdit is null)
        {
            FallbackCompleteByInsert(completion, allInputText);
            return;
        }
        
        if ((completion.TextEdit.InsertRange ?? completion.TextEdit.Range) is {} range)
        {
            Complete(allInputText, (int)range.Start.Character,(int)(range.End.Character - range.Start.Character), completion.Name);
            return;
        }
        
        FallbackCompleteByInsert(completion, allInputText);
    }
    /// <summary>
    /// Tab path. It is the same as insert, except ReplaceRange is preferred over Range.
    /// </summary>
    private void CompleteByReplace(CompletionItemData completion, string allInputText)
    {
        if(completion.TextEdit is null)
        {
            FallbackCompleteByReplace(completion, allInputText);
            return;
        }
        
        if ((completion.TextEdit.ReplaceRange ?? completion.TextEdit.Range) is {} range)
        {
            Complete(allInputText, (int)range.Start.Character,(int)(range.End.Character - range.Start.Character), completion.Name);
            return;
        }
        
        FallbackCompleteByReplace(completion, allInputText);
    }
    /// <summary>
    /// Replaces the whole word around the caret. For "foo.bax" with the caret at 6, the word spans
    /// 4..7, so three characters go and "foo.bar" results. When no valid word is found, start and
    /// end fall back to the caret and nothing is removed.
    /// </summary>
    private void FallbackCompleteByReplace(CompletionItemData completion, string allInputText)
    {
        var wordInfo = GetWordInfoBy(_textEditBox.CaretIndex, allInputText);
        var startComplitePosition = wordInfo.isSuccess ? wordInfo.startWordPosition : _textEditBox.CaretIndex;
        var endCompletePosition = wordInfo.endWordPosition > startComplitePosition ? wordInfo.endWordPosition : _textEditBox.CaretIndex;
        var countRemoveCharacter = 
            _textEditBox.CaretIndex == 0 ? wordInfo.endWordPosition :
            string.IsNullOrEmpty(allInputText) ? 0 :
            endCompletePosition - startComplitePosition;
            
        Complete(allInputText, (int)startComplitePosition, (int)countRemoveCharacter, completion.Name);
    }
    /// <summary>
    /// Removes only from the word start to the caret and keeps the rest. For "foo.bax" with the
    /// caret at 6, "ba" is replaced, giving "foo.barx" with the caret at 7.
    /// </summary>
    private void FallbackCompleteByInsert(CompletionItemData completion, string allInputText)
    {
        var wordInfo = GetWordInfoBy(_textEditBox.CaretIndex, allInputText);
        var startComplitePosition = wordInfo.isSuccess ? wordInfo.startWordPosition : _textEditBox.CaretIndex;
        var countRemoveCharacter = _textEditBox.CaretIndex - startComplitePosition;
        
        Complete(allInputText, (int)startComplitePosition, (int)countRemoveCharacter, completion.Name);
    }
    private void Complete(string text, int startCompletePosition, int countRemoveCharacter, string completion)
    {
        // The list is cleared before the text changes, so the resulting caret move does not
        // trigger another query.
        Completions.Clear();
        _textEditBox.Text = text.Remove(startCompletePosition, countRemoveCharacter).Insert(startCompletePosition, completion);
        // The caret is left just after the inserted completion.
        _textEditBox.CaretIndex = startCompletePosition + completion.Length;
    }
    /// <summary>
    /// The caret read here is the one before the input is applied. A word that starts at that caret
    /// is a new word and needs a letter or "_"; a word that started earlier may be continued by a
    /// digit too.
    /// </summary>
    private bool IsInputCharacterEnteredInWord(int position, string text, char inputCharacter)
    {
        var wordInfo = GetWordInfoBy(position, text);
        return wordInfo.isSuccess
            && ((wordInfo.startWordPosition == _textEditBox.CaretIndex && IsHeadWordCharacter(inputCharacter))
             || (wordInfo.startWordPosition < _textEditBox.CaretIndex && IsTailWordCharacter(inputCharacter)));
    }
    /// <summary>
    /// Scans left from the caret over word characters to find the start, then right from there to
    /// find the end. It succeeds when the word starts with a letter or "_", or when the start is at
    /// the end of the text. For "ab.cd1" with the caret at 6 it returns (true, 3, 6); for "1ab"
    /// with the caret at 3 it returns (false, 0, 3).
    /// </summary>
    private static (bool isSuccess, int startWordPosition, int endWordPosition) GetWordInfoBy(int caretPosition, string allInputText)
    {
        var positionStartWord = caretPosition;
        while (positionStartWord > 0 && IsTailWordCharacter(allInputText[positionStartWord - 1])) positionStartWord--;
        var positionEndWord = positionStartWord;
        while (positionEndWord < allInputText.Length && IsTailWordCharacter(allInputText[positionEndWord])) positionEndWord++;
        return (positionStartWord == allInputText.Length || IsHeadWordCharacter(allInputText[positionStartWord]), positionStartWord, positionEndWord);
    }
    /// <summary>
    /// Word heads are ASCII letters and "_" only.
    /// </summary>
    private static bool IsHeadWordCharacter(char symbol) => char.IsAsciiLetter(symbol) || symbol == '_';
    /// <summary>
    /// char.IsDigit also accepts non-ASCII Unicode decimal digits, so those can continue a word.
    /// </summary>
    private static bool IsTailWordCharacter(char symbol) => IsHeadWordCharacter(symbol) || char.IsDigit(symbol);
    private static bool IsTriggerCharacter(char character) => character is '(' or '.';
}
/// <summary>
/// Name is the text inserted on completion. TextEdit, when present, gives the offsets to replace;
/// otherwise the word around the caret is used.
/// </summary>
public sealed class CompletionItemData
{
    public string ImageSource { get; }
    public string Name { get; }
    public string Type { get; }
    public TextEdit? TextEdit { get; }
    
    public CompletionItemData(string imageSource, string name, string type, TextEdit? textEdit = null)
    {
        ImageSource = imageSource;
        Name = name;
        Type = type;
        TextEdit = textEdit;
    }
}
/// <summary>
/// Range is the fallback for both completion modes. InsertRange is used for Enter and click,
/// ReplaceRange for Tab.
/// </summary>
public sealed class TextEdit
{
    public Range Range { get; }
    public Range? InsertRange { get; }
    public Range? ReplaceRange { get; }
    
    public TextEdit(Range range, Range? insertRange = null, Range? replaceRange = null)
    {
        Range = range;
        InsertRange = insertRange;
        ReplaceRange = replaceRange;
    }
}
/// <summary>
/// End minus Start, in characters, is the number of characters removed before Name is inserted at
/// Start.
/// </summary>
public sealed class Range
{
    public Position Start { get; }
    public Position End { get; }
    
    public Range(Position start, Position end)
    {
        Start = start;
        End = end;
    }
}
/// <summary>
/// Only Character is read by the completion code, as a zero-based index into the single-line text;
/// Line is not consulted.
/// </summary>
public sealed class Position
{
    public uint Line { get; }
    public uint Character { get; }
    
    public Position(uint line, uint character)
    {
        Line = line;
        Character = character;
    }
}

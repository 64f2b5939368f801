using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Datadog.VisualStudio.Shared.Views;

public partial class HighlightedTextBlock : UserControl
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(HighlightedTextBlock),
            new PropertyMetadata(string.Empty, OnTextOrPatternChanged));

    public static readonly DependencyProperty RegexPatternProperty =
        DependencyProperty.Register(nameof(RegexPattern), typeof(string), typeof(HighlightedTextBlock),
            new PropertyMetadata(string.Empty, OnTextOrPatternChanged));

    public static readonly DependencyProperty HighlightBackgroundProperty =
        DependencyProperty.Register(nameof(HighlightBackground), typeof(Brush), typeof(HighlightedTextBlock),
            new PropertyMetadata(Brushes.Transparent, OnTextOrPatternChanged));

    public HighlightedTextBlock()
    {
        this.InitializeComponent();
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string RegexPattern
    {
        get => (string)GetValue(RegexPatternProperty);
        set => SetValue(RegexPatternProperty, value);
    }

    public Brush HighlightBackground
    {
        get => (Brush)GetValue(HighlightBackgroundProperty);
        set => SetValue(HighlightBackgroundProperty, value);
    }

    private static void OnTextOrPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HighlightedTextBlock control)
        {
            control.UpdateTextFormatting();
        }
    }

    private void UpdateTextFormatting()
    {
        // Clearing first makes each rebuild replace the old runs instead of adding to them.
        displayTextBlock.Inlines.Clear();

        // With blank text or a blank pattern, the text is shown plain; null text becomes an empty
        // run.
        if (string.IsNullOrWhiteSpace(Text) || string.IsNullOrWhiteSpace(RegexPattern))
        {
            displayTextBlock.Inlines.Add(new Run(Text ?? string.Empty));
            return;
        }

        try
        {
            // The regex is built again on every change to the text, pattern or brush.
            var regex = new Regex(RegexPattern, RegexOptions.Compiled);
            int lastIndex = 0;

            foreach (Match match in regex.Matches(Text))
            {
                // Adds any unmatched text between the previous match and this one.
                if (match.Index > lastIndex)
                {
                    displayTextBlock.Inlines.Add(new Run(Text.Substring(lastIndex, match.Index - lastIndex)));
                }

                // Highlight only the first capture group of the match.
                if (match.Groups.Count > 1)
                {
                    var highlightedRun = new Run(match.Groups[1].Value)
                    {
                        Background = HighlightBackground,
                    };
                    displayTextBlock.Inlines.Add(highlightedRun);
                }

                // Moves past the whole match, not just group 1, so the next gap starts after it.
                lastIndex = match.Index + match.Length;
            }

            // Adds any text after the last match.
            if (lastIndex < Text.Length)
            {
                displayTextBlock.Inlines.Add(new Run(Text.Substring(lastIndex)));
            }
        }
        catch (Exception)
        {
            // If the regex pattern is invalid, just display the plain text.
            displayTextBlock.Inlines.Add(new Run(Text));
        }
    }
}

/*
 * Runs a step-by-step overlay tutorial: each step dims everything but one rectangle of the
 * control, shows a text label at its own rectangle and displays a "current / total" counter.
 * UITutorialStepInfo holds one step's rectangles and text, and UITutorial keeps them in the Steps
 * dependency property. The previous/next buttons change a private step index, and Update redraws
 * the mask from that index. Clicks are wired on Loaded and unwired on Unloaded. Making the control
 * visible through its Visibility property forces a layout pass and a redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace DranoTia
{
    /// <summary>
    /// One tutorial step, with rectangles in the mask canvas's coordinates: HighlightRect is the
    /// area left undimmed and TextRect places the info label.
    /// </summary>
    public class UITutorialStepInfo
    {
        public Rect HighlightRect { get; set; }
        public Rect TextRect { get; set; }
        public string Text { get; set; }
        public UITutorialStepInfo()
        {
        }

        public UITutorialStepInfo(Rect highlightRect, string text, Rect textRect)
        {
            HighlightRect = highlightRect;
            Text = text;
            TextRect= textRect;
        }
    }

    public class UITutorialStepInfoList : List<UITutorialStepInfo>
    {
        

        public UITutorialStepInfoList()
        {
        }
    }

[TemplatePart(Name = "PART_MaskCanvas", Type = typeof(Canvas))]
[TemplatePart(Name = "PART_MaskBorderRight", Type = typeof(Border))]
[TemplatePart(Name = "PART_MaskBorderBottom", Type = typeof(Border))]
[TemplatePart(Name = "PART_MaskBorderHighlight", Type = typeof(Border))]
[TemplatePart(Name = "PART_CounterTextBlock", Type = typeof(TextBlock))]
[TemplatePart(Name = "PART_PreviousStepButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_NextStepButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_MaskBorderLeft", Type = typeof(Border))]
[TemplatePart(Name = "PART_InfoLabel", Type = typeof(TextBlock))]
[TemplatePart(Name = "PART_MaskBorderTop", Type = typeof(Border))]
public partial class UITutorial : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Zero-based index into Steps. It is not reset when Steps is replaced, so Update and the step
    /// methods must cope with it being out of range.
    /// </summary>
    private int _CurrentStepIndex = 0;

    public UITutorialStepInfoList Steps
    {
        get { return (UITutorialStepInfoList)GetValue(StepsProperty); }
        set
        {
            SetValue(StepsProperty, value);
        }
    }

    public static readonly DependencyProperty StepsProperty =
        DependencyProperty.Register("Steps", typeof(UITutorialStepInfoList), typeof(UITutorial));

    public UITutorial()
    {
        // A fresh list is assigned per instance so that Steps is never null and instances never
        // share a list.
        Steps = new UITutorialStepInfoList();
        InitializeComponent();

    }

    /// <summary>
    /// Hides the base property, so only assignments made through a UITutorial-typed reference run
    /// this setter. Setting it through a base-typed reference or the dependency property does not
    /// redraw.
    /// </summary>
    public new Visibility Visibility
    {
        get => base.Visibility; set
        {
            base.Visibility = value;

            if (value == Visibility.Visible)
            {
                // Update reads the canvas's ActualWidth and ActualHeight, so layout must be
                // current first, for example right after the control becomes visible.
                UpdateLayout();
                Update();
            }
        }
    }

    private void UITutorial_Loaded(object sender, RoutedEventArgs e)
    {
        PART_PreviousStepButton.Click += new System.Windows.RoutedEventHandler(this.PreviousStepButton_Click);
        PART_NextStepButton.Click += new System.Windows.RoutedEventHandler(this.NextStepButton_Click);
        PART_CloseButton.Click += new System.Windows.RoutedEventHandler(this.CloseButton_Click);
    }

    private void UITutorial_Unloaded(object sender, RoutedEventArgs e)
    {
        // A new delegate instance still removes the earlier one, because delegates compare equal
        // by target and method.
        PART_PreviousStepButton.Click -= new System.Windows.RoutedEventHandler(this.PreviousStepButton_Click);
        PART_NextStepButton.Click -= new System.Windows.RoutedEventHandler(this.NextStepButton_Click);
        PART_CloseButton.Click -= new System.Windows.RoutedEventHandler(this.CloseButton_Click);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Each part is assigned only when it is found with the expected type. Otherwise the field
        // keeps its current value.
        System.Windows.Controls.Label label = this.GetTemplateChild("PART_InfoLabel") as System.Windows.Controls.Label;
        if (label != null)
        {
            PART_InfoLabel = label;
        }

        Canvas canvas = this.GetTemplateChild("PART_MaskCanvas") as Canvas;
        if (canvas != null)
        {
            PART_MaskCanvas = canvas;
        }

        Border border = this.GetTemplateChild("PART_MaskBorderLeft") as Border;
        if (border != null)
        {
            PART_MaskBorderLeft = border;
        }
        border = this.GetTemplateChild("PART_MaskBorderTop") as Border;
        if (border != null)
        {
            PART_MaskBorderTop = border;
        }
        border = this.GetTemplateChild("PART_MaskBorderRight") as Border;
        if (border != null)
        {
            PART_MaskBorderRight = border;
        }
        border = this.GetTemplateChild("PART_MaskBorderBottom") as Border;
        if (border != null)
        {
            PART_MaskBorderBottom = border;
        }
        border = this.GetTemplateChild("PART_MaskBorderHighlight") as Border;
        if (border != null)
        {
            PART_MaskBorderHighlight = border;
        }

        TextBlock textBlock = this.GetTemplateChild("PART_CounterTextBlock") as TextBlock;
        if (textBlock != null)
        {
            PART_CounterTextBlock = textBlock;
        }

        Button button = this.GetTemplateChild("PART_PreviousStepButton") as Button;
        if (button != null)
        {
            PART_PreviousStepButton = button;
        }
        button = this.GetTemplateChild("PART_NextStepButton") as Button;
        if (button != null)
        {
            PART_NextStepButton = button;
        }
        button = this.GetTemplateChild("PART_CloseButton") as Button;
        if (button != null)
        {
            PART_CloseButton = button;
        }
    }
    void Update()
    {
        // This covers an empty list and an index left over from a longer list. The screen simply
        // keeps its last drawing.
        if (_CurrentStepIndex >= Steps.Count)
        {
            return;
        }

        var step = Steps[_CurrentStepIndex];

        var highlightRect = step.HighlightRect;
        // The whole canvas in its own coordinates. The four borders below tile it around the
        // highlight: the left and right borders take the full height, and the top and bottom
        // borders fill the column above and below the highlight. For example, with an 800x600
        // canvas and a highlight at (100,50) of size 200x100, the left border is 100x600 at (0,0),
        // the top is 200x50 at (100,0), the right is 500x600 at (300,0) and the bottom is 200x450
        // at (100,150).
        var infoRect = new Rect(0, 0, PART_MaskCanvas.ActualWidth, PART_MaskCanvas.ActualHeight);

        Canvas.SetLeft(PART_MaskBorderLeft, infoRect.Left);
        Canvas.SetTop(PART_MaskBorderLeft, infoRect.Top);
        // The sizes stay non-negative only while HighlightRect lies inside the canvas.
        PART_MaskBorderLeft.Width = highlightRect.Left - infoRect.Left;
        PART_MaskBorderLeft.Height = infoRect.Bottom - infoRect.Top;

        Canvas.SetLeft(PART_MaskBorderTop, highlightRect.Left);
        Canvas.SetTop(PART_MaskBorderTop, infoRect.Top);
        PART_MaskBorderTop.Width = highlightRect.Right - highlightRect.Left;
        PART_MaskBorderTop.Height = highlightRect.Top - infoRect.Top;

        Canvas.SetLeft(PART_MaskBorderRight, highlightRect.Right);
        Canvas.SetTop(PART_MaskBorderRight, infoRect.Top);
        PART_MaskBorderRight.Width = infoRect.Right - highlightRect.Right;
        PART_MaskBorderRight.Height = infoRect.Bottom - infoRect.Top;

        Canvas.SetLeft(PART_MaskBorderBottom, highlightRect.Left);
        Canvas.SetTop(PART_MaskBorderBottom, highlightRect.Bottom);
        PART_MaskBorderBottom.Width = highlightRect.Right - highlightRect.Left;
        PART_MaskBorderBottom.Height = infoRect.Bottom - highlightRect.Bottom;

        Canvas.SetLeft(PART_MaskBorderHighlight, highlightRect.Left);
        Canvas.SetTop(PART_MaskBorderHighlight, highlightRect.Top);
        PART_MaskBorderHighlight.Width = highlightRect.Width;
        PART_MaskBorderHighlight.Height = highlightRect.Height;


        PART_InfoLabel.Content = step.Text;
        PART_InfoLabel.Width = step.TextRect.Width;
        PART_InfoLabel.Height = step.TextRect.Height;

        Canvas.SetTop(PART_InfoLabel, step.TextRect.Top);
        Canvas.SetLeft(PART_InfoLabel, step.TextRect.Left);

        // The counter is one-based: index 0 of 3 steps shows "1 / 3".
        PART_CounterTextBlock.Text = (_CurrentStepIndex + 1).ToString() + " / " + Steps.Count;
    }

    void GoToNextStep()
    {
        // With no steps the modulo below would divide by zero, so nothing happens.
        if (Steps.Count == 0)
        {
            return;
        }
        ++_CurrentStepIndex;
        // Wraps from the last step to the first: index 2 of 3 becomes 3, then 0.
        _CurrentStepIndex %= Steps.Count;

        Update();
    }
    void GoToPreviousStep()
    {
        if (Steps.Count == 0)
        {
            return;
        }
        --_CurrentStepIndex;
        // Lifts any negative index into range: 0 goes to -1, then to 2 with 3 steps.
        while(_CurrentStepIndex < 0) 
        {
            _CurrentStepIndex += Steps.Count;
        }
        // Brings an index that was already past the end (after Steps shrank) back into range.
        _CurrentStepIndex %= Steps.Count;

        Update();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Goes through the hiding Visibility property. Because the value is not Visible, no redraw
        // happens.
        Visibility = Visibility.Hidden;
    }

    private void PreviousStepButton_Click(object sender, RoutedEventArgs e)
    {
        GoToPreviousStep();
    }

    private void NextStepButton_Click(object sender, RoutedEventArgs e)
    {
        GoToNextStep();
    }
}
}

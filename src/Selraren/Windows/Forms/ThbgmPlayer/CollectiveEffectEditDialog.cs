/*
 * A modal dialog that collects one set of effect values for all tracks: the caller sets the
 * properties, shows it, and after OK reads them back. Eight caption and input rows sit in a
 * two-column table, and the first three captions are radio buttons that pick the length basis,
 * which decides the inputs UpdateEnabled turns on. Time boxes keep their last set value in Tag, so
 * their getters fall back to it while the text does not parse, and the coefficient falls back to
 * the fadingCurveCoefficient field the same way. ButtonOK_Click closes the dialog only once every
 * enabled input parses.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  // edits the effect values applied to all tracks at once
  public class CollectiveEffectEditDialog : Form {
    readonly RadioButton radioButtonLength = new RadioButton();
    readonly RadioButton radioButtonTotalLength = new RadioButton();
    readonly RadioButton radioButtonTimesToRepeat = new RadioButton();
    readonly TextBox textBoxFadingStart = new TextBox();
    readonly TextBox textBoxTotalLength = new TextBox();
    readonly NumericUpDown numericUpDownTimesToRepeat = new NumericUpDown();
    readonly TextBox textBoxFadingOffset = new TextBox();
    readonly TextBox textBoxFadingLength = new TextBox();
    readonly TextBox textBoxTrailingSilenceLength = new TextBox();
    readonly FormattingDropDownList<FadingCurveType> dropDownListFadingCurveType = new FormattingDropDownList<FadingCurveType>();
    readonly TextBox textBoxFadingCurveCoefficient = new TextBox();
    readonly Button buttonOK = new Button();
    readonly Button buttonCancel = new Button();

    /// <summary>
    /// the last coefficient given to SetFadingCurveValues, returned by FadingCurveCoefficient while
    /// the text box holds no finite number.
    /// </summary>
    double fadingCurveCoefficient = 1.0;

    #region "accessors"
    public EffectLengthBasis EffectLengthBasis {
      get {
        if (radioButtonTotalLength.Checked)
          return EffectLengthBasis.TotalLength;
        else if (radioButtonTimesToRepeat.Checked)
          return EffectLengthBasis.TimesToRepeat;
        else
          return EffectLengthBasis.Length;
      }
      set {
        // each button is set on its own, so one value checks exactly one of them; a value matching
        // none leaves all three unchecked, and the getter then reports Length.
        radioButtonLength.Checked = (value == EffectLengthBasis.Length);
        radioButtonTotalLength.Checked = (value == EffectLengthBasis.TotalLength);
        radioButtonTimesToRepeat.Checked = (value == EffectLengthBasis.TimesToRepeat);
      }
    }

    public int TimesToRepeat {
      get { return (int)numericUpDownTimesToRepeat.Value; }
      // clamped into the control's range, 0 to 99 after the constructor, e.g. 150 becomes 99 and
      // -3 becomes 0.
      set { numericUpDownTimesToRepeat.Value = Math.Max(numericUpDownTimesToRepeat.Minimum, Math.Min(numericUpDownTimesToRepeat.Maximum, value)); }
    }

    public TimeSpan FadingStart {
      get { return GetTime(textBoxFadingStart); }
      set { SetTime(textBoxFadingStart, value); }
    }

    public TimeSpan FadingOffset {
      get { return GetTime(textBoxFadingOffset); }
      set { SetTime(textBoxFadingOffset, value); }
    }

    public TimeSpan FadingLength {
      get { return GetTime(textBoxFadingLength); }
      set { SetTime(textBoxFadingLength, value); }
    }

    public TimeSpan TotalLength {
      get { return GetTime(textBoxTotalLength); }
      set { SetTime(textBoxTotalLength, value); }
    }

    public TimeSpan TrailingSilenceLength {
      get { return GetTime(textBoxTrailingSilenceLength); }
      set { SetTime(textBoxTrailingSilenceLength, value); }
    }

    public FadingCurveType FadingCurveType {
      get { return dropDownListFadingCurveType.SelectedItem; }
    }

    public double FadingCurveCoefficient {
      get {
        double value;

        return TryParseCoefficient(out value) ? value : fadingCurveCoefficient;
      }
    }
    #endregion

    public CollectiveEffectEditDialog()
      : base()
    {
      var table = new TableLayoutPanel();

      table.AutoSize = true;
      table.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      table.Dock = DockStyle.Fill;
      table.Padding = new Padding(6);
      table.ColumnCount = 2;

      // AddRow places each pair at the current RowCount, so rows appear in call order and the
      // buttons added below land on the row after the last one.
      AddRow(table, radioButtonLength, "FadingStart", textBoxFadingStart);
      AddRow(table, radioButtonTotalLength, "TotalLength", textBoxTotalLength);
      AddRow(table, radioButtonTimesToRepeat, "TimesToRepeat", numericUpDownTimesToRepeat);
      AddRow(table, new Label(), "FadingOffset", textBoxFadingOffset);
      AddRow(table, new Label(), "FadingLength", textBoxFadingLength);
      AddRow(table, new Label(), "TrailingSilenceLength", textBoxTrailingSilenceLength);
      AddRow(table, new Label(), "FadingCurveType", dropDownListFadingCurveType);
      AddRow(table, new Label(), "FadingCurveCoefficient", textBoxFadingCurveCoefficient);

      numericUpDownTimesToRepeat.Maximum = 99;

      // only these four types are offered, in this order; index 0 below makes Linear the first
      // choice until SetFadingCurveValues runs.
      foreach (var type in new FadingCurveType[] {FadingCurveType.Linear, FadingCurveType.Exponential, FadingCurveType.Symmetric, FadingCurveType.Asymmetric})
        dropDownListFadingCurveType.Items.Add(type);

      dropDownListFadingCurveType.StringFormatter = Texts.GetText;
      dropDownListFadingCurveType.SelectedIndex = 0;
      dropDownListFadingCurveType.SelectionChangeCommitted += delegate { // by the user: the curve's default coefficient
        textBoxFadingCurveCoefficient.Text = Effect.GetDefaultCoefficient(FadingCurveType).ToString("R", CultureInfo.InvariantCulture);
      };

      // attached before EffectLengthBasis is set at the end of the constructor, so that first set
      // already runs UpdateEnabled.
      foreach (var radioButton in new RadioButton[] {radioButtonLength, radioButtonTotalLength, radioButtonTimesToRepeat})
        radioButton.CheckedChanged += delegate { UpdateEnabled(); };

      var buttons = new FlowLayoutPanel();

      buttons.AutoSize = true;
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Dock = DockStyle.Fill;
      buttonCancel.Text = Texts.GetText("Cancel");
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonOK.Text = Texts.GetText("OK");
      // buttonOK has no DialogResult of its own, so the dialog stays open unless ButtonOK_Click
      // sets one.
      buttonOK.Click += ButtonOK_Click;
      buttons.Controls.Add(buttonCancel);
      buttons.Controls.Add(buttonOK);
      table.Controls.Add(buttons, 0, table.RowCount);
      table.SetColumnSpan(buttons, 2);

      Controls.Add(table);

      Text = Texts.GetText("CollectiveEffectEditDialog_Text");
      AcceptButton = buttonOK;
      CancelButton = buttonCancel;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;

      EffectLengthBasis = EffectLengthBasis.Length;
      // gives every time box a Tag before any getter runs, since GetTime casts Tag whenever the
      // text does not parse.
      FadingStart = FadingOffset = FadingLength = TotalLength = TrailingSilenceLength = TimeSpan.Zero;
      SetFadingCurveValues(FadingCurveType, fadingCurveCoefficient);
    }

    /// <summary>
    /// the caption may be a radio button or a label; inputs get a fixed width of 120, and RowCount
    /// grows by one per call.
    /// </summary>
    static void AddRow(TableLayoutPanel table, Control caption, string textName, Control input)
    {
      caption.Text = Texts.GetText(textName);
      caption.AutoSize = true;
      caption.Anchor = AnchorStyles.Left;
      input.Width = 120;

      table.Controls.Add(caption, 0, table.RowCount);
      table.Controls.Add(input, 1, table.RowCount);
      table.RowCount++;
    }

    /// <summary>
    /// selects the curve type and keeps the coefficient as the fallback, writing it in round-trip
    /// format so reading it back gives the same double.
    /// </summary>
    public void SetFadingCurveValues(FadingCurveType type, double coefficient)
    {
      dropDownListFadingCurveType.SelectedItem = type;
      fadingCurveCoefficient = coefficient;
      textBoxFadingCurveCoefficient.Text = coefficient.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// FadingLength, TrailingSilenceLength and the curve inputs stay enabled for every basis;
    /// FadingOffset is enabled only with TimesToRepeat.
    /// </summary>
    void UpdateEnabled()
    {
      var basis = EffectLengthBasis;

      textBoxFadingStart.Enabled = (basis == EffectLengthBasis.Length);
      textBoxTotalLength.Enabled = (basis == EffectLengthBasis.TotalLength);
      numericUpDownTimesToRepeat.Enabled = textBoxFadingOffset.Enabled = (basis == EffectLengthBasis.TimesToRepeat);
    }

    #region "values in text boxes"
    static TimeSpan GetTime(TextBox textBox)
    {
      TimeSpan time;

      // e.g. after SetTime with 1:30.000, typing "abc" still yields 90 seconds.
      return TimeText.TryParse(textBox.Text, out time) ? time : (TimeSpan)textBox.Tag;
    }

    static void SetTime(TextBox textBox, TimeSpan time)
    {
      textBox.Tag = time; // the value used while the text is invalid
      textBox.Text = TimeText.Format(time);
    }

    bool TryParseCoefficient(out double value)
    {
      // invariant culture, so "1.5" parses while "1,5" fails; NaN and infinities such as "1e400"
      // are rejected as well.
      return double.TryParse(textBoxFadingCurveCoefficient.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
        && !double.IsNaN(value) && !double.IsInfinity(value);
    }

    // accepts the dialog only when every enabled value is valid
    void ButtonOK_Click(object sender, EventArgs e)
    {
      foreach (var textBox in new TextBox[] {textBoxFadingStart, textBoxTotalLength, textBoxFadingOffset, textBoxFadingLength, textBoxTrailingSilenceLength}) {
        TimeSpan time;

        // an enabled box fails when its text does not parse or is negative, except FadingOffset,
        // which may be negative; the first failing box gets the focus with its text selected.
        if (textBox.Enabled && !(TimeText.TryParse(textBox.Text, out time) && (TimeSpan.Zero <= time || textBox == textBoxFadingOffset))) {
          textBox.Focus();
          textBox.SelectAll();
          return;
        }
      }

      double coefficient;

      // checked whatever the basis, as its box is never disabled.
      if (!TryParseCoefficient(out coefficient)) {
        textBoxFadingCurveCoefficient.Focus();
        textBoxFadingCurveCoefficient.SelectAll();
        return;
      }

      DialogResult = DialogResult.OK;
    }
    #endregion
  }
}

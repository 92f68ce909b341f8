/*
 * Holds one track's output shaping: when the fade starts, how long it lasts, how much silence
 * follows, and which fade curve and coefficient are used. Length setters all funnel into SetTime,
 * which rejects negative times and raises PropertyChanged for the property and for the derived
 * TotalLength; the bulk setters clamp negatives to zero first. Track-based setters turn a repeat
 * count into a fade start through TrackInfo, and Gain evaluates the chosen curve.
 */
using System;
using System.ComponentModel;

namespace Selraren.Formats.Thbgm {
  /// <summary>ループ回数・フェードアウト・末尾の無音の設定</summary>
  public class Effect : INotifyPropertyChanged {
    public const int DefaultTimesToRepeat = 2;
    static readonly TimeSpan DefaultFadingLength = TimeSpan.FromSeconds(10);
    const FadingCurveType DefaultFadingCurveType = FadingCurveType.Exponential;

    TimeSpan fadingStart;
    TimeSpan fadingLength;
    TimeSpan trailingSilenceLength;
    FadingCurveType fadingCurveType = DefaultFadingCurveType;
    /// <summary>
    /// Starts at the Exponential default of 10 so the initial pair of type and coefficient is
    /// valid.
    /// </summary>
    double fadingCurveCoefficient = GetDefaultCoefficient(DefaultFadingCurveType);

    public event PropertyChangedEventHandler PropertyChanged;

    #region "properties"
    public TimeSpan FadingStart {
      get { return fadingStart; }
      set { SetTime(ref fadingStart, value, "FadingStart"); }
    }

    public TimeSpan FadingLength {
      get { return fadingLength; }
      set { SetTime(ref fadingLength, value, "FadingLength"); }
    }

    public TimeSpan TrailingSilenceLength {
      get { return trailingSilenceLength; }
      set { SetTime(ref trailingSilenceLength, value, "TrailingSilenceLength"); }
    }

    public TimeSpan TotalLength {
      get { return fadingStart + fadingLength + trailingSilenceLength; }
    }

    public FadingCurveType FadingCurveType {
      get { return fadingCurveType; }
    }

    public double FadingCurveCoefficient {
      get { return fadingCurveCoefficient; }
    }
    #endregion

    public static Effect CreateDefault(TrackInfo trackInfo)
    {
      var effect = new Effect();

      // The fade starts at the repeat position for two repeats, lasts 10 seconds and is followed
      // by no silence.
      effect.SetLength(trackInfo, DefaultTimesToRepeat, DefaultFadingLength, TimeSpan.Zero, TimeSpan.Zero);

      return effect;
    }

    #region "fading curve"
    public void SetFadingCurve(FadingCurveType type, bool replaceInvalidCoefficient)
    {
      // A default coefficient always passes IsValidCoefficient, so replaceInvalidCoefficient has
      // no effect on this path.
      SetFadingCurve(type, GetDefaultCoefficient(type), replaceInvalidCoefficient);
    }

    /// <param name="replaceInvalidCoefficient">true なら範囲外の係数 (NaN など) を曲線の既定値に置き換え、false なら例外を投げる</param>
    public void SetFadingCurve(FadingCurveType type, double coefficient, bool replaceInvalidCoefficient)
    {
      if (!Enum.IsDefined(typeof(FadingCurveType), type))
        throw new ArgumentOutOfRangeException("type");

      if (!IsValidCoefficient(type, coefficient)) {
        if (!replaceInvalidCoefficient)
          throw new ArgumentOutOfRangeException("coefficient");

        coefficient = GetDefaultCoefficient(type);
      }

      if (fadingCurveType != type) {
        fadingCurveType = type;
        OnPropertyChanged("FadingCurveType");
      }

      if (!fadingCurveCoefficient.Equals(coefficient)) {
        fadingCurveCoefficient = coefficient;
        OnPropertyChanged("FadingCurveCoefficient");
      }
    }

    internal static double GetDefaultCoefficient(FadingCurveType type)
    {
      switch (type) {
        case FadingCurveType.Exponential: return 10;
        case FadingCurveType.Symmetric: return 2;
        case FadingCurveType.Asymmetric: return 2;
        default: return 1;
      }
    }

    static bool IsValidCoefficient(FadingCurveType type, double coefficient)
    {
      // NaN and infinities are rejected for every curve, Linear included, even though Linear
      // ignores the coefficient.
      if (double.IsNaN(coefficient) || double.IsInfinity(coefficient))
        return false;

      switch (type) {
        case FadingCurveType.Linear: return true; // 係数は使わない
        // Exponential needs k above 1; at k = 1 the divisor k - 1 in Gain would be zero.
        case FadingCurveType.Exponential: return 1 < coefficient;
        default: return 0 < coefficient;
      }
    }

    /// <summary>
    /// フェードの進み具合 progress (0..1) における音量 (1..0)。
    /// Linear: 1-x。Exponential: (k^(1-x)-1)/(k-1)、k が大きいほど早く小さくなる。
    /// Symmetric: 1-x^k/(x^k+(1-x)^k)、中点対称の S 字 (k=1 で直線)。
    /// Asymmetric: (1-x)^k (k=1 で直線、k&gt;1 で早く、k&lt;1 で遅く小さくなる)。
    /// </summary>
    internal static double Gain(FadingCurveType type, double coefficient, double progress)
    {
      // Progress is clamped to 0..1, so times outside the fade still give a gain between 0 and 1.
      // With Exponential and k = 10, x = 0.5 gives (√10 - 1) / 9 ≈ 0.24, already below the linear
      // 0.5.
      var x = Math.Max(0.0, Math.Min(1.0, progress));

      switch (type) {
        case FadingCurveType.Exponential:
          return (Math.Pow(coefficient, 1 - x) - 1) / (coefficient - 1);
        case FadingCurveType.Symmetric: {
          var a = Math.Pow(x, coefficient);
          var b = Math.Pow(1 - x, coefficient);
          // At x = 0.5 a and b are equal, so the gain is exactly 0.5 for any k.
          return b / (a + b);
        }
        case FadingCurveType.Asymmetric:
          return Math.Pow(1 - x, coefficient);
        default:
          return 1 - x;
      }
    }
    #endregion

    #region "length"
    public void SetLength(TrackInfo trackInfo, int timesToRepeat, TimeSpan fadingLength, TimeSpan fadingOffset, TimeSpan trailingSilenceLength)
    {
      if (trackInfo == null)
        throw new ArgumentNullException("trackInfo");

      // The fade start is the repeat position for timesToRepeat shifted by fadingOffset; a
      // negative sum is clamped to zero.
      SetLength(trackInfo.CalculateRepeatPosition(timesToRepeat) + fadingOffset, fadingLength, trailingSilenceLength);
    }

    public void SetLength(TimeSpan fadingStart, TimeSpan fadingLength, TimeSpan trailingSilenceLength)
    {
      // Each assignment raises its own events, so listeners may see intermediate totals while the
      // three values change.
      FadingStart = NonNegative(fadingStart);
      FadingLength = NonNegative(fadingLength);
      TrailingSilenceLength = NonNegative(trailingSilenceLength);
    }

    public void SetTotalLength(TimeSpan totalLength, TimeSpan fadingLength, TimeSpan trailingSilenceLength)
    {
      // The fade start is what remains after fade and silence: total 3:00, fade 0:10 and silence
      // 0:02 give start 2:48. If the total is shorter than fade plus silence, the start clamps to
      // zero and TotalLength ends up longer than asked.
      SetLength(totalLength - fadingLength - trailingSilenceLength, fadingLength, trailingSilenceLength);
    }

    /// <summary>ループ回数だけを変える (フェードの長さ、ループ位置からのずれ、無音の長さはそのまま)</summary>
    public void SetTimesToRepeat(TrackInfo trackInfo, int timesToRepeat)
    {
      if (trackInfo == null)
        throw new ArgumentNullException("trackInfo");

      // Measures how far the current fade start lies from the repeat position of the repeat count
      // TrackInfo derives from TotalLength, so a manual shift survives the change of count.
      var offset = fadingStart - trackInfo.CalculateRepeatPosition(trackInfo.CalculateRepeatedTimes(TotalLength));

      SetLength(trackInfo, timesToRepeat, fadingLength, offset, trailingSilenceLength);
    }

    static TimeSpan NonNegative(TimeSpan value)
    {
      return value < TimeSpan.Zero ? TimeSpan.Zero : value;
    }
    #endregion

    internal Effect Clone()
    {
      var cloned = (Effect)MemberwiseClone();

      // MemberwiseClone copies the event's delegate too; clearing it keeps the original's
      // listeners from hearing about changes to the clone.
      cloned.PropertyChanged = null;

      return cloned;
    }

    void SetTime(ref TimeSpan field, TimeSpan value, string propertyName)
    {
      if (value < TimeSpan.Zero)
        throw new ArgumentOutOfRangeException(propertyName);
      if (field == value)
        return;

      field = value;
      OnPropertyChanged(propertyName);
      OnPropertyChanged("TotalLength");
    }

    void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;

      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

/*
 * Pairs a TrackInfo with its Effect and a check state. IsDirty stays set until a caller runs
 * ClearDirty, and Clone carries it over. GetStream creates a new EffectAppliedBgmStream on each
 * call from the track info, the current effect and the given BGM source path.
 */
using System;
using System.ComponentModel;

using Selraren.Formats.Thbgm;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  /// <summary>作品の1曲と、その抽出・再生の設定 (エフェクトとチェック)</summary>
  public class Track {
    bool isChecked;

    public TrackInfo TrackInfo { get; private set; }
    public Effect Effect { get; private set; }

    /// <summary>抽出する曲か (リストビューのチェックボックス)</summary>
    public bool Checked {
      get { return isChecked; }
      set {
        if (isChecked == value)
          return;

        isChecked = value;
        IsDirty = true;
      }
    }

    /// <summary>Checked か Effect が変わった</summary>
    public bool IsDirty { get; private set; }

    /// <summary>
    /// new tracks get the default effect for their info and start checked.
    /// </summary>
    public Track(TrackInfo trackInfo)
      : this(trackInfo, Effect.CreateDefault(trackInfo), true)
    {
    }

    public Track(TrackInfo trackInfo, Effect effect, bool isChecked)
    {
      if (trackInfo == null)
        throw new ArgumentNullException("trackInfo");
      if (effect == null)
        throw new ArgumentNullException("effect");

      TrackInfo = trackInfo;
      Effect = effect;
      // set on the field so the constructor does not mark the track dirty.
      this.isChecked = isChecked;
      // any property change on the effect marks the track dirty.
      Effect.PropertyChanged += EffectPropertyChanged;
    }

    public void ClearDirty()
    {
      IsDirty = false;
    }

    /// <summary>Effect も複製する</summary>
    public Track Clone()
    {
      // the copy keeps IsDirty and listens only to its own effect.
      return new Track(TrackInfo, Effect.Clone(), isChecked) {IsDirty = this.IsDirty};
    }

    public EffectAppliedBgmStream GetStream(string bgmSourcePath)
    {
      return new EffectAppliedBgmStream(TrackInfo, Effect, bgmSourcePath);
    }

    void EffectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      IsDirty = true;
    }
  }
}

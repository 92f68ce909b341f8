/*
 * Dialog that edits tag values and an output file name format applying to many tracks at once. The
 * format box is filled from a context menu: presets replace its text, and tokens are appended
 * after a space. Every change re-renders an example by formatting trackForDefaults with the
 * current TrackFormatInfo. Three check boxes mirror fields of TrackFormatInfo, and the lockChanged
 * flag keeps the check box handlers and OnTrackFormatInfoChanged from re-entering each other.
 * Setting TrackForDefaults fills the tag boxes from a TrackTag, and the public getters read those
 * boxes back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Selraren.Formats.Thbgm;

namespace Selraren.Applications.ThbgmExtractor
{
    public partial class CollectiveTrackTagEditDialog : Form, ITrackFormatProvider
    {
        /// <summary>
        /// Set while the format info is being pushed into the check boxes or a handler is writing
        /// it. Handlers and the TrackFormatInfo setter return early while it is set, so a
        /// programmatic Checked change does not loop back.
        /// </summary>
        private bool lockChanged = false;
        private TrackInfo trackForDefaults;

        public string OutputFileName {
            get { return this.textBoxOutputFileName.Text; }
            set { this.textBoxOutputFileName.Text = value; }
        }

        /// <summary>
        /// Never null: the setter replaces null with a fresh instance.
        /// </summary>
        private TrackFormatInfo trackFormatInfo = new TrackFormatInfo();
        public Selraren.Formats.Thbgm.TrackFormatInfo TrackFormatInfo {
            get { return trackFormatInfo; }
            set {
                // This is a reference comparison, so assigning the same instance after mutating it
                // does not refresh the controls; OnShown covers the initial sync.
                if (trackFormatInfo == value)
                    return;

                trackFormatInfo = value ?? new TrackFormatInfo();

                // When assigned from inside a handler, only the field changes; the surrounding
                // handler is responsible for the refresh.
                if (lockChanged)
                    return;

                try {
                    lockChanged = true;
                    OnTrackFormatInfoChanged();
                }
                finally {
                    lockChanged = false;
                }
            }
        }

        /// <summary>
        /// Explicit implementation, reachable only through the interface; the dialog passes itself
        /// as this provider to TrackTag when filling the tag boxes.
        /// </summary>
        Selraren.Formats.Thbgm.TrackFormatInfo Selraren.Applications.ThbgmExtractor.ITrackFormatProvider.FormatProvider {
            get { return this.trackFormatInfo; }
        }

        public string Album { get { return this.textBoxAlbum.Text; } }
        /// <summary>
        /// Multi-value fields are edited as one text each and turned into arrays through
        /// TrackTag.GetSplitted. The boxes are filled from TrackTag's Joined* properties.
        /// </summary>
        public string[] Performers { get { return TrackTag.GetSplitted(this.textBoxPerformers.Text); } }
        public string[] AlbumArtists { get { return TrackTag.GetSplitted(this.textBoxAlbumArtists.Text); } }
        public string[] Composers { get { return TrackTag.GetSplitted(this.textBoxComposers.Text); } }
        public string[] Genres { get { return TrackTag.GetSplitted(this.textBoxGenres.Text); } }
        public string Comment { get { return this.textBoxComment.Text; } }

        public Selraren.Formats.Thbgm.TrackInfo TrackForDefaults {
            get { return trackForDefaults; }
            set {
                // Reassigning the same track is ignored, so the user's edits in the tag boxes are
                // not overwritten by a refill.
                if (this.trackForDefaults == value)
                    return;

                this.trackForDefaults = value;
                OnTrackForDefaultsChanged();
            }
        }

        /// <summary>
        /// Menu item that carries the format text to insert. The click handler tells the kinds
        /// apart by runtime type.
        /// </summary>
        private class TrackInfoFormatToolStripMenuItem : ToolStripMenuItem {
            public string Format { get; private set; }

            public TrackInfoFormatToolStripMenuItem(string format, string text, EventHandler onClick)
                : base(text, null, onClick)
            {
                this.Format = format;
            }
        }

        /// <summary>
        /// Adds no members and serves only as a type marker for preset items. Because it also is a
        /// TrackInfoFormatToolStripMenuItem, the click handler must test for it first.
        /// </summary>
        private class TrackInfoFormatPresetToolStripMenuItem : TrackInfoFormatToolStripMenuItem {
            public TrackInfoFormatPresetToolStripMenuItem(string format, string text, EventHandler onClick)
                : base(format, text, onClick)
            {
            }
        }

        public CollectiveTrackTagEditDialog()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it adds items to contextMenuStripFormats,
            // which is created there.
            Initialize();
        }

        private void Initialize()
        {
            // Submenu of presets, each of which replaces the whole format text.
            var formatpreset = new ToolStripMenuItem(ThbgmExtractor.GetText("CollectiveTrackTagEditDialog_Presets"));

            foreach (var preset in new[] {
                new {Format = "$title",                     Text = ThbgmExtractor.GetText("FileNameFormat_Preset_TitleOnly")},
                new {Format = "$trackno. $title",           Text = ThbgmExtractor.GetText("FileNameFormat_Preset_MusicRoomStyle1")},
                new {Format = "No$trackno. $title",         Text = ThbgmExtractor.GetText("FileNameFormat_Preset_MusicRoomStyle2")},
                new {Format = "$prefix_$trackno",           Text = ThbgmExtractor.GetText("FileNameFormat_Preset_Th06BgmFileStyle")},
                new {Format = "$pshortest$trackno：$title", Text = ThbgmExtractor.GetText("FileNameFormat_Preset_THxxBGMStyle")},
            }) {
                formatpreset.DropDownItems.Add(new TrackInfoFormatPresetToolStripMenuItem(preset.Format, preset.Text, contextMenuStripFormats_ItemsClick));
            }

            this.contextMenuStripFormats.Items.AddRange(new ToolStripItem[] {
                formatpreset,
                new ToolStripSeparator(),
            });

            // Single tokens, each appended to the existing format text.
            foreach (var format in new[] {
                new {Format = "$title",     Text = ThbgmExtractor.GetText("FileNameFormat_title")},
                new {Format = "$trackno",   Text = ThbgmExtractor.GetText("FileNameFormat_trackno")},
                new {Format = "$tracks",    Text = ThbgmExtractor.GetText("FileNameFormat_tracks")},
                new {Format = "$creator",   Text = ThbgmExtractor.GetText("FileNameFormat_creator")},
                new {Format = "$product",   Text = ThbgmExtractor.GetText("FileNameFormat_product")},
                new {Format = "$pshort1",   Text = ThbgmExtractor.GetText("FileNameFormat_pshort1")},
                new {Format = "$pshort2",   Text = ThbgmExtractor.GetText("FileNameFormat_pshort2")},
                new {Format = "$pshortest", Text = ThbgmExtractor.GetText("FileNameFormat_pshortest")},
                new {Format = "$prefix",    Text = ThbgmExtractor.GetText("FileNameFormat_prefix")},
                new {Format = "$ryear",     Text = ThbgmExtractor.GetText("FileNameFormat_ryear")},
                new {Format = "$rmonth",    Text = ThbgmExtractor.GetText("FileNameFormat_rmonth")},
                new {Format = "$rday",      Text = ThbgmExtractor.GetText("FileNameFormat_rday")},
            }) {
                this.contextMenuStripFormats.Items.Add(new TrackInfoFormatToolStripMenuItem(format.Format, format.Text, contextMenuStripFormats_ItemsClick));
            }

            this.contextMenuStripFormats.Items.AddRange(new ToolStripItem[] {
                new ToolStripSeparator(),
                new ToolStripMenuItem(
                    ThbgmExtractor.GetText("CollectiveTrackTagEditDialog_Clear"), null,
                    delegate (object sender, EventArgs e) {
                        // Clearing raises TextChanged, so the example label is updated as well.
                        this.textBoxOutputFileName.Clear();
                    }),
            });
        }

        protected override void OnShown(EventArgs e)
        {
            // Syncs the check boxes and the example even if TrackFormatInfo was never assigned.
            // lockChanged is false here, so a Checked value that really changes fires its handler,
            // which writes the same value back and refreshes once more under the lock.
            OnTrackFormatInfoChanged();
            base.OnShown(e);
        }

        private void buttonSetFormat_Click(object sender, EventArgs e)
        {
            var button = (sender as Control);

            // Opens the menu at the mouse position, converted to the button's coordinates.
            this.contextMenuStripFormats.Show(button, button.PointToClient(Cursor.Position));
        }

        private void textBoxOutputFileName_TextChanged(object sender, EventArgs e)
        {
            // Without a sample track the raw format text is shown unformatted.
            string formattedvalue = (this.trackForDefaults == null)
                ? this.textBoxOutputFileName.Text
                : trackForDefaults.ToString(this.textBoxOutputFileName.Text, this.trackFormatInfo);

            this.labelExample.Text = ThbgmExtractor.GetText("CollectiveTrackTagEditDialog_ExampleFormatString",
                formattedvalue);
        }

        private void contextMenuStripFormats_ItemsClick(object sender, EventArgs e)
        {
            // Presets are checked first because a preset item would also pass the base-type test
            // below.
            if (sender is TrackInfoFormatPresetToolStripMenuItem) {
                var presetitem = sender as TrackInfoFormatPresetToolStripMenuItem;

                this.textBoxOutputFileName.Text = presetitem.Format;
            }
            else if (sender is TrackInfoFormatToolStripMenuItem) {
                var menuitem = sender as TrackInfoFormatToolStripMenuItem;

                // With text "$trackno." and token "$title", the result is "$trackno. $title". In
                // an empty box the token is inserted without a leading space.
                if (0 < this.textBoxOutputFileName.TextLength)
                    this.textBoxOutputFileName.Text = string.Format("{0} {1}", this.textBoxOutputFileName.Text, menuitem.Format);
                else
                    this.textBoxOutputFileName.Text = menuitem.Format;
            }
        }

        private void checkBoxZeroPadding_CheckedChanged(object sender, EventArgs e)
        {
            if (lockChanged)
                return;

            try {
                lockChanged = true;
                // Mutates the shared instance directly rather than assigning TrackFormatInfo, so
                // the refresh is done here under the lock.
                this.trackFormatInfo.ZeroPadding = checkBoxZeroPadding.Checked;
                OnTrackFormatInfoChanged();
            }
            finally {
                lockChanged = false;
            }
        }

        private void checkBoxUseWaveDashInsteadOfFullWidthTilde_CheckedChanged(object sender, EventArgs e)
        {
            if (lockChanged)
                return;

            try {
                lockChanged = true;

                // Clears every bit under WaveDashMask and then sets exactly one choice: WaveDash
                // when checked, FullwidthTilde when unchecked.
                if (checkBoxUseWaveDashInsteadOfFullWidthTilde.Checked)
                    TrackFormatInfo.TitleUnificationOptions = (TrackFormatInfo.TitleUnificationOptions & ~TitleUnificationOptions.WaveDashMask) | TitleUnificationOptions.WaveDash;
                else
                    TrackFormatInfo.TitleUnificationOptions = (TrackFormatInfo.TitleUnificationOptions & ~TitleUnificationOptions.WaveDashMask) | TitleUnificationOptions.FullwidthTilde;

                OnTrackFormatInfoChanged();
            }
            finally {
                lockChanged = false;
            }
        }

        private void checkBoxUseTwoSpacesInsteadOfIdeographicSpace_CheckedChanged(object sender, EventArgs e)
        {
            if (lockChanged)
                return;

            try {
                lockChanged = true;

                // Same pattern as the tilde option: bits under WhiteSpaceMask are cleared, then
                // TwoSpaces or Ideographic is set.
                if (checkBoxUseTwoSpacesInsteadOfIdeographicSpace.Checked)
                    TrackFormatInfo.TitleUnificationOptions = (TrackFormatInfo.TitleUnificationOptions & ~TitleUnificationOptions.WhiteSpaceMask) | TitleUnificationOptions.TwoSpaces;
                else
                    TrackFormatInfo.TitleUnificationOptions = (TrackFormatInfo.TitleUnificationOptions & ~TitleUnificationOptions.WhiteSpaceMask) | TitleUnificationOptions.Ideographic;

                OnTrackFormatInfoChanged();
            }
            finally {
                lockChanged = false;
            }
        }

        private void OnTrackFormatInfoChanged()
        {
            this.checkBoxZeroPadding.Checked = this.trackFormatInfo.ZeroPadding;
            // Checked only when the masked bits equal WaveDash exactly; any other value under the
            // mask shows as unchecked. The same holds for the TwoSpaces check below.
            this.checkBoxUseWaveDashInsteadOfFullWidthTilde.Checked = (this.trackFormatInfo.TitleUnificationOptions & TitleUnificationOptions.WaveDashMask) == TitleUnificationOptions.WaveDash;
            this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace.Checked = (this.trackFormatInfo.TitleUnificationOptions & TitleUnificationOptions.WhiteSpaceMask) == TitleUnificationOptions.TwoSpaces;

            // Called directly with a null sender to redraw the example; the handler does not read
            // its arguments.
            textBoxOutputFileName_TextChanged(null, EventArgs.Empty);
        }

        private void OnTrackForDefaultsChanged()
        {
            // With no track, all six tag boxes are emptied.
            if (this.trackForDefaults == null) {
                this.textBoxAlbum.Text          = string.Empty;
                this.textBoxPerformers.Text     = string.Empty;
                this.textBoxAlbumArtists.Text   = string.Empty;
                this.textBoxComposers.Text      = string.Empty;
                this.textBoxGenres.Text         = string.Empty;
                this.textBoxComment.Text        = string.Empty;
            }
            else {
                // Passes the dialog as the ITrackFormatProvider. The boxes are filled only when
                // TrackForDefaults changes, so later format option changes do not refill them.
                var tag = new TrackTag(this.trackForDefaults, this);

                this.textBoxAlbum.Text          = tag.Album;
                this.textBoxPerformers.Text     = tag.JoinedPerformers;
                this.textBoxAlbumArtists.Text   = tag.JoinedAlbumArtists;
                this.textBoxComposers.Text      = tag.JoinedComposers;
                this.textBoxGenres.Text         = tag.JoinedGenres;
                this.textBoxComment.Text        = tag.Comment;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Enter also reaches here, because this button is the form's AcceptButton.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}

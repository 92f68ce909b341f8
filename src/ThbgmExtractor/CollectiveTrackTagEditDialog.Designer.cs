using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selraren.Applications.ThbgmExtractor
{
    partial class CollectiveTrackTagEditDialog
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
          this.components = new System.ComponentModel.Container();
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectiveTrackTagEditDialog));
          this.textBoxOutputFileName = new System.Windows.Forms.TextBox();
          this.buttonOK = new System.Windows.Forms.Button();
          this.buttonCancel = new System.Windows.Forms.Button();
          this.labelExample = new System.Windows.Forms.Label();
          this.buttonSetFormat = new System.Windows.Forms.Button();
          this.contextMenuStripFormats = new System.Windows.Forms.ContextMenuStrip(this.components);
          this.checkBoxZeroPadding = new System.Windows.Forms.CheckBox();
          this.checkBoxUseWaveDashInsteadOfFullWidthTilde = new System.Windows.Forms.CheckBox();
          this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace = new System.Windows.Forms.CheckBox();
          this.label2 = new System.Windows.Forms.Label();
          this.label3 = new System.Windows.Forms.Label();
          this.label4 = new System.Windows.Forms.Label();
          this.label5 = new System.Windows.Forms.Label();
          this.label6 = new System.Windows.Forms.Label();
          this.label7 = new System.Windows.Forms.Label();
          this.label8 = new System.Windows.Forms.Label();
          this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
          this.textBoxComment = new System.Windows.Forms.TextBox();
          this.textBoxGenres = new System.Windows.Forms.TextBox();
          this.textBoxComposers = new System.Windows.Forms.TextBox();
          this.textBoxAlbumArtists = new System.Windows.Forms.TextBox();
          this.textBoxPerformers = new System.Windows.Forms.TextBox();
          this.panel1 = new System.Windows.Forms.Panel();
          this.groupBox1 = new System.Windows.Forms.GroupBox();
          this.textBoxAlbum = new System.Windows.Forms.TextBox();
          this.tableLayoutPanel1.SuspendLayout();
          this.panel1.SuspendLayout();
          this.groupBox1.SuspendLayout();
          this.SuspendLayout();
          // 
          // textBoxOutputFileName
          // 
          resources.ApplyResources(this.textBoxOutputFileName, "textBoxOutputFileName");
          this.textBoxOutputFileName.Name = "textBoxOutputFileName";
          this.textBoxOutputFileName.TextChanged += new System.EventHandler(this.textBoxOutputFileName_TextChanged);
          // 
          // buttonOK
          // 
          resources.ApplyResources(this.buttonOK, "buttonOK");
          this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
          this.buttonOK.Name = "buttonOK";
          this.buttonOK.UseVisualStyleBackColor = true;
          this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
          // 
          // buttonCancel
          // 
          resources.ApplyResources(this.buttonCancel, "buttonCancel");
          this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
          this.buttonCancel.Name = "buttonCancel";
          this.buttonCancel.UseVisualStyleBackColor = true;
          // 
          // labelExample
          // 
          resources.ApplyResources(this.labelExample, "labelExample");
          this.labelExample.Name = "labelExample";
          // 
          // buttonSetFormat
          // 
          resources.ApplyResources(this.buttonSetFormat, "buttonSetFormat");
          this.buttonSetFormat.Name = "buttonSetFormat";
          this.buttonSetFormat.UseVisualStyleBackColor = true;
          this.buttonSetFormat.Click += new System.EventHandler(this.buttonSetFormat_Click);
          // 
          // contextMenuStripFormats
          // 
          this.contextMenuStripFormats.Name = "contextMenuStripFormats";
          resources.ApplyResources(this.contextMenuStripFormats, "contextMenuStripFormats");
          // 
          // checkBoxZeroPadding
          // 
          resources.ApplyResources(this.checkBoxZeroPadding, "checkBoxZeroPadding");
          this.checkBoxZeroPadding.Name = "checkBoxZeroPadding";
          this.checkBoxZeroPadding.UseVisualStyleBackColor = true;
          this.checkBoxZeroPadding.CheckedChanged += new System.EventHandler(this.checkBoxZeroPadding_CheckedChanged);
          // 
          // checkBoxUseWaveDashInsteadOfFullWidthTilde
          // 
          resources.ApplyResources(this.checkBoxUseWaveDashInsteadOfFullWidthTilde, "checkBoxUseWaveDashInsteadOfFullWidthTilde");
          this.checkBoxUseWaveDashInsteadOfFullWidthTilde.Name = "checkBoxUseWaveDashInsteadOfFullWidthTilde";
          this.checkBoxUseWaveDashInsteadOfFullWidthTilde.UseVisualStyleBackColor = true;
          this.checkBoxUseWaveDashInsteadOfFullWidthTilde.CheckedChanged += new System.EventHandler(this.checkBoxUseWaveDashInsteadOfFullWidthTilde_CheckedChanged);
          // 
          // checkBoxUseTwoSpacesInsteadOfIdeographicSpace
          // 
          resources.ApplyResources(this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace, "checkBoxUseTwoSpacesInsteadOfIdeographicSpace");
          this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace.Name = "checkBoxUseTwoSpacesInsteadOfIdeographicSpace";
          this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace.UseVisualStyleBackColor = true;
          this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace.CheckedChanged += new System.EventHandler(this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace_CheckedChanged);
          // 
          // label2
          // 
          resources.ApplyResources(this.label2, "label2");
          this.label2.Name = "label2";
          // 
          // label3
          // 
          resources.ApplyResources(this.label3, "label3");
          this.label3.Name = "label3";
          // 
          // label4
          // 
          resources.ApplyResources(this.label4, "label4");
          this.label4.Name = "label4";
          // 
          // label5
          // 
          resources.ApplyResources(this.label5, "label5");
          this.label5.Name = "label5";
          // 
          // label6
          // 
          resources.ApplyResources(this.label6, "label6");
          this.label6.Name = "label6";
          // 
          // label7
          // 
          resources.ApplyResources(this.label7, "label7");
          this.label7.Name = "label7";
          // 
          // label8
          // 
          resources.ApplyResources(this.label8, "label8");
          this.label8.Name = "label8";
          // 
          // tableLayoutPanel1
          // 
          resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
          this.tableLayoutPanel1.Controls.Add(this.textBoxComment, 1, 6);
          this.tableLayoutPanel1.Controls.Add(this.textBoxGenres, 1, 5);
          this.tableLayoutPanel1.Controls.Add(this.textBoxComposers, 1, 4);
          this.tableLayoutPanel1.Controls.Add(this.textBoxAlbumArtists, 1, 3);
          this.tableLayoutPanel1.Controls.Add(this.textBoxPerformers, 1, 2);
          this.tableLayoutPanel1.Controls.Add(this.label8, 0, 6);
          this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
          this.tableLayoutPanel1.Controls.Add(this.label6, 0, 4);
          this.tableLayoutPanel1.Controls.Add(this.label7, 0, 5);
          this.tableLayoutPanel1.Controls.Add(this.label5, 0, 3);
          this.tableLayoutPanel1.Controls.Add(this.label4, 0, 2);
          this.tableLayoutPanel1.Controls.Add(this.label3, 0, 1);
          this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
          this.tableLayoutPanel1.Controls.Add(this.textBoxAlbum, 1, 1);
          this.tableLayoutPanel1.Name = "tableLayoutPanel1";
          // 
          // textBoxComment
          // 
          resources.ApplyResources(this.textBoxComment, "textBoxComment");
          this.textBoxComment.Name = "textBoxComment";
          // 
          // textBoxGenres
          // 
          resources.ApplyResources(this.textBoxGenres, "textBoxGenres");
          this.textBoxGenres.Name = "textBoxGenres";
          // 
          // textBoxComposers
          // 
          resources.ApplyResources(this.textBoxComposers, "textBoxComposers");
          this.textBoxComposers.Name = "textBoxComposers";
          // 
          // textBoxAlbumArtists
          // 
          resources.ApplyResources(this.textBoxAlbumArtists, "textBoxAlbumArtists");
          this.textBoxAlbumArtists.Name = "textBoxAlbumArtists";
          // 
          // textBoxPerformers
          // 
          resources.ApplyResources(this.textBoxPerformers, "textBoxPerformers");
          this.textBoxPerformers.Name = "textBoxPerformers";
          // 
          // panel1
          // 
          this.panel1.Controls.Add(this.textBoxOutputFileName);
          this.panel1.Controls.Add(this.labelExample);
          this.panel1.Controls.Add(this.buttonSetFormat);
          this.panel1.Controls.Add(this.groupBox1);
          resources.ApplyResources(this.panel1, "panel1");
          this.panel1.Name = "panel1";
          // 
          // groupBox1
          // 
          resources.ApplyResources(this.groupBox1, "groupBox1");
          this.groupBox1.Controls.Add(this.checkBoxZeroPadding);
          this.groupBox1.Controls.Add(this.checkBoxUseWaveDashInsteadOfFullWidthTilde);
          this.groupBox1.Controls.Add(this.checkBoxUseTwoSpacesInsteadOfIdeographicSpace);
          this.groupBox1.Name = "groupBox1";
          this.groupBox1.TabStop = false;
          // 
          // textBoxAlbum
          // 
          resources.ApplyResources(this.textBoxAlbum, "textBoxAlbum");
          this.textBoxAlbum.Name = "textBoxAlbum";
          // 
          // CollectiveTrackTagEditDialog
          // 
          this.AcceptButton = this.buttonOK;
          resources.ApplyResources(this, "$this");
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.CancelButton = this.buttonCancel;
          this.Controls.Add(this.buttonCancel);
          this.Controls.Add(this.buttonOK);
          this.Controls.Add(this.tableLayoutPanel1);
          this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
          this.MaximizeBox = false;
          this.MinimizeBox = false;
          this.Name = "CollectiveTrackTagEditDialog";
          this.tableLayoutPanel1.ResumeLayout(false);
          this.tableLayoutPanel1.PerformLayout();
          this.panel1.ResumeLayout(false);
          this.panel1.PerformLayout();
          this.groupBox1.ResumeLayout(false);
          this.groupBox1.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion

        private TextBox textBoxOutputFileName;
        private Button buttonOK;
        private Button buttonCancel;
        private Label labelExample;
        private Button buttonSetFormat;
        private ContextMenuStrip contextMenuStripFormats;
        private CheckBox checkBoxZeroPadding;
        private CheckBox checkBoxUseWaveDashInsteadOfFullWidthTilde;
        private CheckBox checkBoxUseTwoSpacesInsteadOfIdeographicSpace;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private GroupBox groupBox1;
        private TextBox textBoxComment;
        private TextBox textBoxGenres;
        private TextBox textBoxComposers;
        private TextBox textBoxAlbumArtists;
        private TextBox textBoxPerformers;
        private TextBox textBoxAlbum;
    }
}

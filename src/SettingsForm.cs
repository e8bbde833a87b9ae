/*
 * Edits the proxy settings and two boolean options held in SyncService.Preferences. On load, the
 * stored values are copied into the controls, and ProxyMode_CheckedChanged then enables the host,
 * port, user and password boxes only when the third mode is checked. On save, a host without a
 * port is rejected; after the user confirms, the values are written back, saved,
 * AppHost.ConfigStore is reloaded and the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Resources;

namespace App {
	public partial class SettingsForm : Form{
		private System.ComponentModel.IContainer components;
		private TabPage proxyTabPage;
		private Label proxyLabel1;
		private Label proxyLabel2;
		private Label proxyLabel3;
		private TextBox proxyPasswordTextBox;
		private TextBox proxyUserTextBox;
		private TextBox proxyPortTextBox;
		private TextBox proxyHostTextBox;
		private Label proxyLabel4;
		private Label proxyLabel5;
		private RadioButton thirdModeRadioButton;
		private RadioButton secondModeRadioButton;
		private RadioButton firstModeRadioButton;
		private TabControl tabControl;
		private TabPage generalTabPage;
		private Button saveButton;
		private CheckBox optionCheckBox;
		private Label infoLabel;
		private CheckBox hiddenOptionCheckBox;
		public  SettingsForm(){
			InitializeComponent();
		}
		private void SaveButton_Click(object sender, System.EventArgs e){
			// Cleaning the box itself means the port the user sees is the one that gets checked,
			// because pasted text does not pass through the KeyPress filter.
			proxyPortTextBox.Text = Utilities.DigitsOnly(proxyPortTextBox.Text);
			// A port is needed only when a host is given. A blank or whitespace-only host skips
			// this check, and an empty port is then stored as 0 below.
			if (proxyHostTextBox.Text.Trim() != "") {
				if (proxyPortTextBox.Text.Trim() == "") {
					DialogResult result = MessageBox.Show(EmbeddedStrings.ReadString(36499),EmbeddedStrings.ReadString(36622),(MessageBoxButtons)Numbers.GetConstant(11927),(MessageBoxIcon)Numbers.GetConstant(11931));
					proxyPortTextBox.Focus();
					return;
				}
			}
			// Nothing is written unless the dialog result equals this constant. Any other answer
			// leaves the preferences unchanged and the form open.
			if ((int)MessageBox.Show(EmbeddedStrings.ReadString(36633),EmbeddedStrings.ReadString(36730),(MessageBoxButtons)Numbers.GetConstant(11935),(MessageBoxIcon)Numbers.GetConstant(11939)) == Numbers.GetConstant(11943)) {
				// If no mode button is checked, ProxyMode keeps its stored value.
				if (firstModeRadioButton.Checked) {
					SyncService.Preferences.Proxy.ProxyMode = Numbers.GetConstant(11947);
				}
				if (secondModeRadioButton.Checked) {
					SyncService.Preferences.Proxy.ProxyMode = Numbers.GetConstant(11951);
				}
				if (thirdModeRadioButton.Checked) {
					SyncService.Preferences.Proxy.ProxyMode = Numbers.GetConstant(11955);
				}
				SyncService.Preferences.Proxy.ProxyHost = proxyHostTextBox.Text;
				// TryParse fails on empty or too-large digit strings such as "99999999999", so 0
				// is stored instead of an exception being thrown.
				SyncService.Preferences.Proxy.ProxyPort = int.TryParse(Utilities.DigitsOnly(proxyPortTextBox.Text), out int port) ? port : 0;
				SyncService.Preferences.Proxy.ProxyUser = proxyUserTextBox.Text;
				SyncService.Preferences.Proxy.ProxyPassword = proxyPasswordTextBox.Text;
				SyncService.Preferences.DisableTls12 = optionCheckBox.Checked;
				SyncService.Preferences.Tls12 = hiddenOptionCheckBox.Checked;
				// The preferences are saved before the store is reloaded, so the reload reads the
				// new values.
				SyncService.Preferences.Save();
				AppHost.ConfigStore.Reload();
				Close();
			}
		}
		private void SettingsForm_Load(object sender, System.EventArgs e){
			proxyHostTextBox.Text = SyncService.Preferences.Proxy.ProxyHost;
			// A port at or below this constant is shown as an empty box rather than as a number.
			if (SyncService.Preferences.Proxy.ProxyPort > Numbers.GetConstant(11959)) {
				proxyPortTextBox.Text = System.Convert.ToString(SyncService.Preferences.Proxy.ProxyPort);
			}else{
				proxyPortTextBox.Text = "";
			}
			proxyUserTextBox.Text = SyncService.Preferences.Proxy.ProxyUser;
			proxyPasswordTextBox.Text = SyncService.Preferences.Proxy.ProxyPassword;
			if (SyncService.Preferences.Proxy.ProxyMode == (0)) {
				firstModeRadioButton.Checked = Numbers.GetConstant(11963) != (0);
			}
			if (SyncService.Preferences.Proxy.ProxyMode == Numbers.GetConstant(11967)) {
				secondModeRadioButton.Checked = Numbers.GetConstant(11971) != (0);
			}
			if (SyncService.Preferences.Proxy.ProxyMode == Numbers.GetConstant(11975)) {
				thirdModeRadioButton.Checked = Numbers.GetConstant(11979) != (0);
			}
			// This is called directly because setting Checked to the value it already has raises
			// no CheckedChanged event, and the text boxes' Enabled state would then stay stale.
			ProxyMode_CheckedChanged(sender, e);
			optionCheckBox.Checked = SyncService.Preferences.DisableTls12;
			hiddenOptionCheckBox.Checked = SyncService.Preferences.Tls12;
		}
		/// <summary>
		/// The host, port, user and password apply only to the manual proxy.
		/// </summary>
		private void ProxyMode_CheckedChanged(object sender, System.EventArgs e){
			// The first and second buttons raise this event, and they also change when the third
			// button is selected or cleared.
			proxyHostTextBox.Enabled = thirdModeRadioButton.Checked;
			proxyPortTextBox.Enabled = thirdModeRadioButton.Checked;
			proxyUserTextBox.Enabled = thirdModeRadioButton.Checked;
			proxyPasswordTextBox.Enabled = thirdModeRadioButton.Checked;
		}
		/// <summary>
		/// Control keys such as Backspace pass through. Any other non-digit key is marked handled
		/// according to the constant, so it is not typed.
		/// </summary>
		private void PortTextBox_KeyPress(object sender, KeyPressEventArgs e){
			if (!char.IsControl(e.KeyChar)) {
				if (!char.IsDigit(e.KeyChar)) {
					e.Handled = Numbers.GetConstant(11983) != (0);
				}
			}
			base.OnKeyPress(e);
		}
		protected override void Dispose(bool disposing){
			if (disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Layout is suspended while the controls are configured and resumed at the end. The Load,
		/// Click and CheckedChanged handlers are attached here.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SettingsForm));
			proxyTabPage = new TabPage();
			proxyLabel1 = new Label();
			proxyLabel2 = new Label();
			proxyLabel3 = new Label();
			proxyPasswordTextBox = new TextBox();
			proxyUserTextBox = new TextBox();
			proxyPortTextBox = new TextBox();
			proxyHostTextBox = new TextBox();
			proxyLabel4 = new Label();
			proxyLabel5 = new Label();
			thirdModeRadioButton = new RadioButton();
			secondModeRadioButton = new RadioButton();
			firstModeRadioButton = new RadioButton();
			tabControl = new TabControl();
			generalTabPage = new TabPage();
			hiddenOptionCheckBox = new CheckBox();
			optionCheckBox = new CheckBox();
			infoLabel = new Label();
			saveButton = new Button();
			proxyTabPage.SuspendLayout();
			tabControl.SuspendLayout();
			generalTabPage.SuspendLayout();
			SuspendLayout();
			proxyTabPage.Controls.Add(proxyLabel1);
			proxyTabPage.Controls.Add(proxyLabel2);
			proxyTabPage.Controls.Add(proxyLabel3);
			proxyTabPage.Controls.Add(proxyPasswordTextBox);
			proxyTabPage.Controls.Add(proxyUserTextBox);
			proxyTabPage.Controls.Add(proxyPortTextBox);
			proxyTabPage.Controls.Add(proxyHostTextBox);
			proxyTabPage.Controls.Add(proxyLabel4);
			proxyTabPage.Controls.Add(proxyLabel5);
			proxyTabPage.Controls.Add(thirdModeRadioButton);
			proxyTabPage.Controls.Add(secondModeRadioButton);
			proxyTabPage.Controls.Add(firstModeRadioButton);
			proxyTabPage.Location = new System.Drawing.Point(Numbers.GetConstant(11987), Numbers.GetConstant(11991));
			proxyTabPage.Name = EmbeddedStrings.ReadString(36747);
			proxyTabPage.Padding = new Padding(Numbers.GetConstant(11995));
			proxyTabPage.Size = new System.Drawing.Size(Numbers.GetConstant(11999), Numbers.GetConstant(12003));
			proxyTabPage.TabIndex = Numbers.GetConstant(12007);
			proxyTabPage.Text = EmbeddedStrings.ReadString(36764);
			proxyTabPage.UseVisualStyleBackColor = Numbers.GetConstant(12011) != 0;
			proxyLabel1.AutoSize = Numbers.GetConstant(12015) != 0;
			proxyLabel1.Location = new System.Drawing.Point(Numbers.GetConstant(12019), Numbers.GetConstant(12023));
			proxyLabel1.Name = EmbeddedStrings.ReadString(36775);
			proxyLabel1.Size = new System.Drawing.Size(Numbers.GetConstant(12027), Numbers.GetConstant(12031));
			proxyLabel1.TabIndex = Numbers.GetConstant(12035);
			proxyLabel1.Text = EmbeddedStrings.ReadString(36788);
			proxyLabel2.AutoSize = Numbers.GetConstant(12039) != 0;
			proxyLabel2.Location = new System.Drawing.Point(Numbers.GetConstant(12043), Numbers.GetConstant(12047));
			proxyLabel2.Name = EmbeddedStrings.ReadString(36956);
			proxyLabel2.Size = new System.Drawing.Size(Numbers.GetConstant(12051), Numbers.GetConstant(12055));
			proxyLabel2.TabIndex = Numbers.GetConstant(12059);
			proxyLabel2.Text = EmbeddedStrings.ReadString(36969);
			proxyLabel3.AutoSize = Numbers.GetConstant(12063) != 0;
			proxyLabel3.Location = new System.Drawing.Point(Numbers.GetConstant(12067), Numbers.GetConstant(12071));
			proxyLabel3.Name = EmbeddedStrings.ReadString(36982);
			proxyLabel3.Size = new System.Drawing.Size(Numbers.GetConstant(12075), Numbers.GetConstant(12079));
			proxyLabel3.TabIndex = Numbers.GetConstant(12083);
			proxyLabel3.Text = EmbeddedStrings.ReadString(36995);
			proxyPasswordTextBox.Location = new System.Drawing.Point(Numbers.GetConstant(12087), Numbers.GetConstant(12091));
			proxyPasswordTextBox.Name = EmbeddedStrings.ReadString(37028);
			proxyPasswordTextBox.Size = new System.Drawing.Size(Numbers.GetConstant(12095), Numbers.GetConstant(12099));
			proxyPasswordTextBox.TabIndex = Numbers.GetConstant(12103);
			proxyPasswordTextBox.UseSystemPasswordChar = Numbers.GetConstant(12107) != 0;
			proxyUserTextBox.Location = new System.Drawing.Point(Numbers.GetConstant(12111), Numbers.GetConstant(12115));
			proxyUserTextBox.Name = EmbeddedStrings.ReadString(37047);
			proxyUserTextBox.Size = new System.Drawing.Size(Numbers.GetConstant(12119), Numbers.GetConstant(12123));
			proxyUserTextBox.TabIndex = Numbers.GetConstant(12127);
			proxyPortTextBox.Location = new System.Drawing.Point(Numbers.GetConstant(12131), Numbers.GetConstant(12135));
			proxyPortTextBox.Name = EmbeddedStrings.ReadString(37070);
			proxyPortTextBox.Size = new System.Drawing.Size(Numbers.GetConstant(12139), Numbers.GetConstant(12143));
			proxyPortTextBox.TabIndex = Numbers.GetConstant(12147);
			proxyPortTextBox.KeyPress += new KeyPressEventHandler(PortTextBox_KeyPress);
			proxyHostTextBox.Location = new System.Drawing.Point(Numbers.GetConstant(12151), Numbers.GetConstant(12155));
			proxyHostTextBox.Name = EmbeddedStrings.ReadString(37089);
			proxyHostTextBox.Size = new System.Drawing.Size(Numbers.GetConstant(12159), Numbers.GetConstant(12163));
			proxyHostTextBox.TabIndex = Numbers.GetConstant(12167);
			proxyLabel4.AutoSize = Numbers.GetConstant(12171) != 0;
			proxyLabel4.Location = new System.Drawing.Point(Numbers.GetConstant(12175), Numbers.GetConstant(12179));
			proxyLabel4.Name = EmbeddedStrings.ReadString(37102);
			proxyLabel4.Size = new System.Drawing.Size(Numbers.GetConstant(12183), Numbers.GetConstant(12187));
			proxyLabel4.TabIndex = Numbers.GetConstant(12191);
			proxyLabel4.Text = EmbeddedStrings.ReadString(37115);
			proxyLabel5.AutoSize = Numbers.GetConstant(12195) != 0;
			proxyLabel5.Location = new System.Drawing.Point(Numbers.GetConstant(12199), Numbers.GetConstant(12203));
			proxyLabel5.Name = EmbeddedStrings.ReadString(37128);
			proxyLabel5.Size = new System.Drawing.Size(Numbers.GetConstant(12207), Numbers.GetConstant(12211));
			proxyLabel5.TabIndex = Numbers.GetConstant(12215);
			proxyLabel5.Text = EmbeddedStrings.ReadString(37141);
			thirdModeRadioButton.AutoSize = Numbers.GetConstant(12219) != 0;
			thirdModeRadioButton.Location = new System.Drawing.Point(Numbers.GetConstant(12223), Numbers.GetConstant(12227));
			thirdModeRadioButton.Name = EmbeddedStrings.ReadString(37160);
			thirdModeRadioButton.Size = new System.Drawing.Size(Numbers.GetConstant(12231), Numbers.GetConstant(12235));
			thirdModeRadioButton.TabIndex = Numbers.GetConstant(12239);
			thirdModeRadioButton.Text = EmbeddedStrings.ReadString(37179);
			thirdModeRadioButton.UseVisualStyleBackColor = Numbers.GetConstant(12243) != 0;
			secondModeRadioButton.AutoSize = Numbers.GetConstant(12247) != 0;
			secondModeRadioButton.Checked = Numbers.GetConstant(12251) != 0;
			secondModeRadioButton.Location = new System.Drawing.Point(Numbers.GetConstant(12255), Numbers.GetConstant(12259));
			secondModeRadioButton.Name = EmbeddedStrings.ReadString(37216);
			secondModeRadioButton.Size = new System.Drawing.Size(Numbers.GetConstant(12263), Numbers.GetConstant(12267));
			secondModeRadioButton.TabIndex = Numbers.GetConstant(12271);
			secondModeRadioButton.TabStop = Numbers.GetConstant(12275) != 0;
			secondModeRadioButton.Text = EmbeddedStrings.ReadString(37231);
			secondModeRadioButton.UseVisualStyleBackColor = Numbers.GetConstant(12279) != 0;
			secondModeRadioButton.CheckedChanged +=new System.EventHandler(ProxyMode_CheckedChanged);
			firstModeRadioButton.AutoSize = Numbers.GetConstant(12283) != 0;
			firstModeRadioButton.Location = new System.Drawing.Point(Numbers.GetConstant(12287), Numbers.GetConstant(12291));
			firstModeRadioButton.Name = EmbeddedStrings.ReadString(37308);
			firstModeRadioButton.Size = new System.Drawing.Size(Numbers.GetConstant(12295), Numbers.GetConstant(12299));
			firstModeRadioButton.TabIndex = Numbers.GetConstant(12303);
			firstModeRadioButton.Text = EmbeddedStrings.ReadString(37331);
			firstModeRadioButton.UseVisualStyleBackColor = Numbers.GetConstant(12307) != 0;
			firstModeRadioButton.CheckedChanged +=new System.EventHandler(ProxyMode_CheckedChanged);
			tabControl.Controls.Add(proxyTabPage);
			tabControl.Controls.Add(generalTabPage);
			tabControl.Location = new System.Drawing.Point(Numbers.GetConstant(12311), Numbers.GetConstant(12315));
			tabControl.Name = EmbeddedStrings.ReadString(37350);
			tabControl.SelectedIndex = Numbers.GetConstant(12319);
			tabControl.Size = new System.Drawing.Size(Numbers.GetConstant(12323), Numbers.GetConstant(12327));
			tabControl.TabIndex = Numbers.GetConstant(12331);
			generalTabPage.Controls.Add(hiddenOptionCheckBox);
			generalTabPage.Controls.Add(optionCheckBox);
			generalTabPage.Controls.Add(infoLabel);
			generalTabPage.Location = new System.Drawing.Point(Numbers.GetConstant(12335), Numbers.GetConstant(12339));
			generalTabPage.Name = EmbeddedStrings.ReadString(37373);
			generalTabPage.Padding = new Padding(Numbers.GetConstant(12343));
			generalTabPage.Size = new System.Drawing.Size(Numbers.GetConstant(12347), Numbers.GetConstant(12351));
			generalTabPage.TabIndex = Numbers.GetConstant(12355);
			generalTabPage.Text = EmbeddedStrings.ReadString(37390);
			generalTabPage.UseVisualStyleBackColor = Numbers.GetConstant(12359) != 0;
			hiddenOptionCheckBox.AutoSize = Numbers.GetConstant(12363) != 0;
			hiddenOptionCheckBox.Location = new System.Drawing.Point(Numbers.GetConstant(12367), Numbers.GetConstant(12371));
			hiddenOptionCheckBox.Name = EmbeddedStrings.ReadString(37397);
			hiddenOptionCheckBox.Size = new System.Drawing.Size(Numbers.GetConstant(12375), Numbers.GetConstant(12379));
			hiddenOptionCheckBox.TabIndex = Numbers.GetConstant(12383);
			hiddenOptionCheckBox.Text = EmbeddedStrings.ReadString(37436);
			hiddenOptionCheckBox.UseVisualStyleBackColor = Numbers.GetConstant(12387) != 0;
			hiddenOptionCheckBox.Visible = Numbers.GetConstant(12391) != 0;
			optionCheckBox.AutoSize = Numbers.GetConstant(12395) != 0;
			optionCheckBox.Location = new System.Drawing.Point(Numbers.GetConstant(12399), Numbers.GetConstant(12403));
			optionCheckBox.Name = EmbeddedStrings.ReadString(37525);
			optionCheckBox.Size = new System.Drawing.Size(Numbers.GetConstant(12407), Numbers.GetConstant(12411));
			optionCheckBox.TabIndex = Numbers.GetConstant(12415);
			optionCheckBox.Text = EmbeddedStrings.ReadString(37546);
			optionCheckBox.UseVisualStyleBackColor = Numbers.GetConstant(12419) != 0;
			infoLabel.AutoSize = Numbers.GetConstant(12423) != 0;
			infoLabel.Location = new System.Drawing.Point(Numbers.GetConstant(12427), Numbers.GetConstant(12431));
			infoLabel.Name = EmbeddedStrings.ReadString(37577);
			infoLabel.Size = new System.Drawing.Size(Numbers.GetConstant(12435), Numbers.GetConstant(12439));
			infoLabel.TabIndex = Numbers.GetConstant(12443);
			infoLabel.Text = resources.GetString(EmbeddedStrings.ReadString(37590));
			infoLabel.TextAlign = (System.Drawing.ContentAlignment) Numbers.GetConstant(12447);
			saveButton.Location = new System.Drawing.Point(Numbers.GetConstant(12451), Numbers.GetConstant(12455));
			saveButton.Name = EmbeddedStrings.ReadString(37613);
			saveButton.Size = new System.Drawing.Size(Numbers.GetConstant(12459), Numbers.GetConstant(12463));
			saveButton.TabIndex = Numbers.GetConstant(12467);
			saveButton.Text = EmbeddedStrings.ReadString(37642);
			saveButton.UseVisualStyleBackColor = Numbers.GetConstant(12471) != 0;
			saveButton.Click +=new System.EventHandler(SaveButton_Click);
			AutoScaleDimensions = new System.Drawing.SizeF(Numbers.GetFloatConstant(12475),Numbers.GetFloatConstant(12479));
			AutoScaleMode = (AutoScaleMode)Numbers.GetConstant(12483);
			ClientSize = new System.Drawing.Size(Numbers.GetConstant(12487), Numbers.GetConstant(12491));
			Controls.Add(saveButton);
			Controls.Add(tabControl);
			Icon = ((System.Drawing.Icon)(resources.GetObject(EmbeddedStrings.ReadString(37655))));
			MaximizeBox = Numbers.GetConstant(12495) != 0;
			MinimizeBox = Numbers.GetConstant(12499) != 0;
			Name = EmbeddedStrings.ReadString(37676);
			ShowInTaskbar = Numbers.GetConstant(12503) != 0;
			StartPosition = (FormStartPosition) Numbers.GetConstant(12507);
			Text = EmbeddedStrings.ReadString(37707);
			Load +=new System.EventHandler(SettingsForm_Load);
			proxyTabPage.ResumeLayout(Numbers.GetConstant(12511) != 0);
			proxyTabPage.PerformLayout();
			tabControl.ResumeLayout(Numbers.GetConstant(12515) != 0);
			generalTabPage.ResumeLayout(Numbers.GetConstant(12519) != 0);
			generalTabPage.PerformLayout();
			ResumeLayout(Numbers.GetConstant(12523) != 0);
		}
	}
}

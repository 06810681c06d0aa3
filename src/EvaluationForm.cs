/*
 * Shows a fixed dialog with no control box whose two buttons start disabled, so the user must wait
 * out the countdown before leaving. A one-second timer steps a progress bar from 0 to 10 and then
 * enables both buttons. Either button sets DialogResult to OK and closes the form. The order
 * button and both link labels first start a process from a string looked up through
 * StringLookup.smethod_1.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

internal sealed class EvaluationForm : Form
{
    private System.ComponentModel.IContainer components;

    private LinkLabel upperLinkLabel;

    private Button continueButton;

    private Label messageLabel;

    private Button orderButton;

    private LinkLabel lowerLinkLabel;

    private ProgressBar waitProgressBar;

    private Timer countdownTimer;

    public EvaluationForm()
    {
        // The message is three looked-up pieces joined in order. It is assigned after
        // InitializeComponent, so it replaces the label text set there.
        string text = StringLookup.smethod_1(674358524);
        text += StringLookup.smethod_1(674358401);
        text += StringLookup.smethod_1(674358398);
        this.InitializeComponent();
        this.waitProgressBar.Minimum = 0;
        this.waitProgressBar.Maximum = 10;
        this.waitProgressBar.Value = 0;
        this.messageLabel.Text = text;
        this.countdownTimer.Interval = 1000;
        this.countdownTimer.Start();
    }

    private void countdownTimer_Tick(object sender, EventArgs e)
    {
        // Ticks one to ten raise the value to 10, and the eleventh tick sees 10 and enables the
        // buttons, so the wait is about eleven seconds.
        if (this.waitProgressBar.Value == 10)
        {
            this.countdownTimer.Stop();
            this.continueButton.Enabled = true;
            this.orderButton.Enabled = true;
        }
        else
        {
            this.waitProgressBar.Value++;
        }
    }

    private void continueButton_Click(object sender, EventArgs e)
    {
        this.CloseWithOk();
    }

    private void orderButton_Click(object sender, EventArgs e)
    {
        Process.Start(StringLookup.smethod_1(674358327));
        this.CloseWithOk();
    }

    /// <summary>
    /// Both buttons end here, so the caller sees DialogResult.OK whichever was pressed.
    /// </summary>
    private void CloseWithOk()
    {
        base.DialogResult = DialogResult.OK;
        base.Close();
    }

    private void lowerLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        Process.Start(StringLookup.smethod_1(674359255));
    }

    private void upperLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        Process.Start(StringLookup.smethod_1(674359284));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.upperLinkLabel = new LinkLabel();
        this.continueButton = new Button();
        this.messageLabel = new Label();
        this.orderButton = new Button();
        this.lowerLinkLabel = new LinkLabel();
        this.waitProgressBar = new ProgressBar();
        this.countdownTimer = new Timer();
        this.countdownTimer.Tick += this.countdownTimer_Tick;
        this.upperLinkLabel.AutoSize = true;
        this.upperLinkLabel.Font = new Font(StringLookup.smethod_1(674359227), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.upperLinkLabel.Location = new Point(12, 82);
        this.upperLinkLabel.Name = StringLookup.smethod_1(674359200);
        this.upperLinkLabel.Size = new Size(160, 13);
        this.upperLinkLabel.TabIndex = 0;
        this.upperLinkLabel.TabStop = true;
        this.upperLinkLabel.Text = StringLookup.smethod_1(674359122);
        this.upperLinkLabel.LinkClicked += this.upperLinkLabel_LinkClicked;
        this.continueButton.Enabled = false;
        this.continueButton.Location = new Point(211, 159);
        this.continueButton.Name = StringLookup.smethod_1(674359153);
        this.continueButton.Size = new Size(129, 24);
        this.continueButton.TabIndex = 1;
        this.continueButton.Text = StringLookup.smethod_1(674359067);
        this.continueButton.UseVisualStyleBackColor = true;
        this.continueButton.Click += this.continueButton_Click;
        this.messageLabel.Font = new Font(StringLookup.smethod_1(674359227), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.messageLabel.Location = new Point(12, 9);
        this.messageLabel.Name = StringLookup.smethod_1(674359041);
        this.messageLabel.Size = new Size(393, 73);
        this.messageLabel.TabIndex = 2;
        this.messageLabel.Text = StringLookup.smethod_1(674359091);
        this.orderButton.Enabled = false;
        this.orderButton.Location = new Point(76, 159);
        this.orderButton.Name = StringLookup.smethod_1(674359080);
        this.orderButton.Size = new Size(129, 24);
        this.orderButton.TabIndex = 3;
        this.orderButton.Text = StringLookup.smethod_1(674359006);
        this.orderButton.UseVisualStyleBackColor = true;
        this.orderButton.Click += this.orderButton_Click;
        this.lowerLinkLabel.AutoSize = true;
        this.lowerLinkLabel.Font = new Font(StringLookup.smethod_1(674359227), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.lowerLinkLabel.Location = new Point(12, 104);
        this.lowerLinkLabel.Name = StringLookup.smethod_1(674358983);
        this.lowerLinkLabel.Size = new Size(201, 13);
        this.lowerLinkLabel.TabIndex = 4;
        this.lowerLinkLabel.TabStop = true;
        this.lowerLinkLabel.Text = StringLookup.smethod_1(674359031);
        this.lowerLinkLabel.LinkClicked += this.lowerLinkLabel_LinkClicked;
        this.waitProgressBar.Location = new Point(15, 128);
        this.waitProgressBar.Name = StringLookup.smethod_1(674358927);
        this.waitProgressBar.Size = new Size(390, 23);
        this.waitProgressBar.TabIndex = 5;
        this.AutoScaleDimensions = new SizeF(96f, 96f);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoSize = true;
        this.ClientSize = new Size(418, 190);
        this.ControlBox = false;
        this.Controls.Add(this.waitProgressBar);
        this.Controls.Add(this.lowerLinkLabel);
        this.Controls.Add(this.orderButton);
        this.Controls.Add(this.messageLabel);
        this.Controls.Add(this.continueButton);
        this.Controls.Add(this.upperLinkLabel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringLookup.smethod_1(674358973);
        this.Text = StringLookup.smethod_1(674358956);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

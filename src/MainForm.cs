/*
 * Builds a window whose controls feed IOCtrl and GetQRCodeImage. Open passes the chosen link type,
 * port text and baud rate to IOCtrl, Send writes the text box's bytes to it, and Close shuts the
 * link. QR draws the same text at the chosen pixels per module. Each action writes its result to
 * the status label. The controls are fields, so every handler reads their values at click time.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace P038_ODM_utility
{
    /// <summary>
    /// Main window: opens, writes and closes a printer link and draws QR codes.
    /// </summary>
    class MainForm : Form
    {
        ComboBox typeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        TextBox portBox = new TextBox { Text = "USB" };//端口号/IP地址
        NumericUpDown baudBox = new NumericUpDown { Maximum = 921600, Value = 19200, Width = 80 };
        TextBox dataBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Width = 560, Height = 100 };
        NumericUpDown ppmBox = new NumericUpDown { Minimum = 1, Maximum = 40, Value = 5, Width = 50 };
        Label status = new Label { AutoSize = true };
        PictureBox picture = new PictureBox { SizeMode = PictureBoxSizeMode.CenterImage, BackColor = Color.White };

        public MainForm()
        {
            Text = "P038 ODM utility";
            ClientSize = new Size(600, 560);
            // The list is filled from IOCtrl.IOType, so a new enum member becomes a new choice;
            // selecting index 0 keeps SelectedItem non-null for the cast in OpenLink.
            foreach (var t in Enum.GetValues(typeof(IOCtrl.IOType))) { typeBox.Items.Add(t); }
            typeBox.SelectedIndex = 0;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            var closeButton = NewButton("Close", (s, e) => status.Text = "Close: " + IOCtrl.Close());
            var qrButton = NewButton("QR", ShowQRCode);
            // Items flow in this order, and the breaks below give four rows: link settings through
            // Close, then the data, Send, size and QR controls, then status, then the picture.
            panel.Controls.AddRange(new Control[] { typeBox, portBox, baudBox, NewButton("Open", OpenLink), closeButton,
                dataBox, NewButton("Send", (s, e) => status.Text = "Write: " + IOCtrl.Write(Encoding.Default.GetBytes(dataBox.Text))),
                ppmBox, qrButton, status, picture });
            panel.SetFlowBreak(closeButton, true);
            panel.SetFlowBreak(qrButton, true);
            panel.SetFlowBreak(status, true);
            Controls.Add(panel);
        }

        static Button NewButton(string text, EventHandler click)
        {
            var button = new Button { Text = text };
            button.Click += click;
            return button;
        }

        void OpenLink(object sender, EventArgs e)
        {
            // The boxed enum item is cast back to IOType, and the decimal baud value (0 to 921600)
            // is truncated to int; it is passed for every link type.
            bool opened = IOCtrl.Open((IOCtrl.IOType)typeBox.SelectedItem, portBox.Text, (int)baudBox.Value);
            // Both the return value and isOpen are shown, so the label reports the link's state
            // after the call.
            status.Text = "Open: " + opened + ", isOpen: " + IOCtrl.isOpen;
        }

        void ShowQRCode(object sender, EventArgs e)
        {
            // The box value of 1 to 40 is pixels per module, so a 21-module version 1 code at 5
            // gives 105 px.
            picture.Image = GetQRCodeImage.Generator(dataBox.Text, (int)ppmBox.Value);
            // A white margin gives the code the quiet zone that Generator leaves out.
            picture.Size = picture.Image.Size + new Size(40, 40);
            status.Text = "QR: " + picture.Image.Width + " px";
        }
    }
}

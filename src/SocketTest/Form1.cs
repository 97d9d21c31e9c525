/*
 * Drives a test window whose buttons start and stop a server on a fixed port and open a second,
 * client window. Server status text goes to the upper rich text box and received text to the lower
 * one. Both arrive through callbacks that are posted through the captured UI context, since the
 * server may raise them from other threads.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using YSocket;
using YSocket.AsyncSocket;

namespace SocketTest
{
    public partial class Form1 : Form
    {

        QualarexAsyncServerSocket _server;
        SynchronizationContext _uiContext;

        public Form1()
        {
            InitializeComponent();
            // Read after InitializeComponent has created controls, so the Windows Forms context is
            // in place; the server callbacks post to it.
            this._uiContext = SynchronizationContext.Current;

            this.UControlSetup();
            this.UControlAction();
        }

        private void UControlAction()
        {

            this.button1.Click += 서버시작;
            this.button2.Click += 서버종료;
            this.button3.Click += 클라이언트시작;
        }

        private void 클라이언트시작(object sender,EventArgs e)
        {

            Form2 frm2 = new Form2();
            frm2.Show();
        }



        private void 서버종료(object sender, EventArgs e)
        {
            // Null-conditional, so pressing end before start does nothing.
            this._server?.Close();
        }

        private void 서버시작(object sender, EventArgs e)
        {
            this._server = QualarexAsyncSocketFactory.SetupServer(Yun통신규약.사용포트a);
            this._server.ActSysMessage += args =>
            {
                _uiContext.Post(new SendOrPostCallback(a => { this.richTextBox1.AppendText(args); }), null);
            };
            this._server.ActReceiveMessage += args =>
            {
                _uiContext.Post(new SendOrPostCallback(a => { this.richTextBox2.AppendText(args); }), null);
            };
            // Not awaited; Start returns false without listening when the end point or protocol
            // settings are missing.
            this._server.Start();
        }



        private void UControlSetup()
        {
            this.button1.Text = "start";
            this.button2.Text = "end";
            this.button3.Text = "Client";
        }
    }


}

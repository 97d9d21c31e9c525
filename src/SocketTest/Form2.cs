/*
 * A small window that drives one QualarexAsyncClientSocket: button1 creates and connects a client,
 * button2 closes it, and button3 sends the text box's contents. The client's system messages are
 * appended to the rich text box on the UI thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using YSocket;
using YSocket.AsyncSocket;

namespace SocketTest
{
    public partial class Form2 : Form
    {

        QualarexAsyncClientSocket _client;
        SynchronizationContext _uiContext;

        public Form2()
        {
            InitializeComponent();
            // The constructor runs on the UI thread, so this is the window's context. Posting
            // through it lets the handler below touch richTextBox1 whichever thread raises
            // ActSysMessage.
            this._uiContext = SynchronizationContext.Current;

            this.UControlSetup();
            this.UControlAction();
        }

        private void UControlAction()
        {

            this.button1.Click += 클라이언트접속;
            this.button2.Click += 클라이언트종료;
            this.button3.Click += 전송;
        }

        /// <summary>
        /// Each click replaces _client with a new client, so the other buttons act on the most
        /// recent one.
        /// </summary>
        private void 클라이언트접속(object sender, EventArgs e)
        {
            // Connects to the port Form1's server listens on.
            this._client = QualarexAsyncSocketFactory.SetupClient(Yun통신규약.사용포트a);
            this._client.ActSysMessage += args =>
            {
                _uiContext.Post(new SendOrPostCallback(a => { this.richTextBox1.AppendText(args); }), null);
            };
            this._client.Connect();
        }

        private void 클라이언트종료(object sender, EventArgs e)
        {
            // The null-conditional makes "end" before any "connect" do nothing.
            this._client?.Close();
        }

        private void 전송(object sender, EventArgs e)
        {
            // Both the client and its ActSendMessage delegate may be null, and either makes "send"
            // do nothing.
            this._client?.ActSendMessage?.Invoke(this.textBox1.Text);
        }

        private void UControlSetup()
        {
            this.button1.Text = "connect";
            this.button2.Text = "end";
            this.button3.Text = "send";
        }
    }
}

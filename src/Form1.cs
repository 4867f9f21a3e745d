using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Server
{
    public partial class Form1 : Form
    {
        private Helper _helper;

        private string _output;
        private Button btnSend;
        private ListBox ipList;
        private bool UDP = false;
        private Button btnUse;

        public Form1()
        {
            //set all initial variables
            InitializeComponent();
        }
        
        //sendoff function to add all ip addresses into a list
        private void btnSend_Click(object sender, EventArgs e)
        {
            IPAddress[] address = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

            for (int i = 0; i < address.Length; ++i)
            {
                // Only 4-byte addresses (IPv4) are listed. IPv6 addresses are 16 bytes and are
                // left out.
                if (address[i].GetAddressBytes().Length == 4)
                {
                    ipList.Items.Add(address[i].ToString());
                }
            }
            // Hiding the button means the list is filled once. A second click would add every
            // address again.
            btnSend.Visible = false;
        }

        private void btnUse_Click(object sender, EventArgs e)
        {
            //Convert.ToString gives "" when no ip is selected
            string selectedIP = Convert.ToString(ipList.SelectedItem);

            IPAddress[] address = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // If no listed address matches the selection, this stays null, and the TcpListener
            // constructor throws; that is caught below and the thread ends.
            IPAddress ipAddress = null;

            for (int i = 0; i < address.Length; ++i)
            {
                if (address[i].ToString() == selectedIP)
                {
                    ipAddress = address[i];
                }
            }

            //listen on its own thread so the window keeps responding
            new Thread(() => CreateListener(ipAddress)) { IsBackground = true }.Start();
        }

        public void CreateListener(IPAddress ip)
        {

            TcpListener server = null;
            try
            {
                server = new TcpListener(ip, 80);
                // Each listener thread gets its own Helper, so logins only last as long as this
                // listener runs.
                _helper = new Helper();
            }
            catch (Exception ex)
            {
                _output = "Error: " + ex.ToString();
                return;
            }


            while (true)
            {
                Thread.Sleep(10);

                //clientIP will be the user connection
                string clientIP;
                // The buffer starts zero-filled, so any bytes Read leaves unused act as the
                // terminator GetLastIndex looks for.
                byte[] bytesReceived = new byte[256];

                //start server and try to accept tcp connections
                server.Start();
                // This blocks the background thread until a client connects, so clients are served
                // one at a time.
                TcpClient client = server.AcceptTcpClient();
                clientIP = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();

                //create byte array to hold incoming message
                NetworkStream stream = client.GetStream();
                stream.Read(bytesReceived, 0, bytesReceived.Length);

                //check how big the incoming file is, to create another array
                int fileSize;
                // The message ends at the first run of three zero bytes. For example, "LIN
                // admin|admin" followed by zeros gives 15.
                fileSize = GetLastIndex(bytesReceived);

                // Zero means no terminator was found or the message starts with a zero byte. Since
                // fileSize > 0 here, _request[0] below always exists.
                if (fileSize == 0)
                {
                    _output = "missing entry";
                    client.Close();
                    continue;
                }

                //get how big the fileSize is and go through to create another
                //bytes array to hold the incoming stream up to the data it was
                //instantiated with
                byte[] _bytes = new byte[fileSize];

                for (int i = 0; i < fileSize; ++i)
                {
                    _bytes[i] = bytesReceived[i];
                }

                //convert the byte array of the incoming message to a string and
                //check if it UDP or TCP
                string _request;
                _request = System.Text.Encoding.ASCII.GetString(_bytes, 0, _bytes.Length);

                //figure out and see if the incoming message is a udp or tcp message
                //TCP will always be true, this is for future UDP implementation
                if (_request[0] == 'U')
                {
                    UDP = true;
                }

                //send the client stream to the Helper Class to manipulate it
                _helper.ProcessMessage(client, stream, _bytes, clientIP, ip, 80);

                //if the client message was a udp message we want to reply with a UDP message
                if (UDP)
                {
                    _helper.SendUDP(_bytes, clientIP, ip, 80);
                    // Reset so the next connection starts as TCP-only.
                    UDP = false;
                }

                //this is all output
                byte[] outputbytes = _helper._bytesSent;

                //the reply is sent, close the connection
                client.Close();
            }
        }
        
        //this function iterates through until it gets the entire message size
        private int GetLastIndex(byte[] _bytes)
        {
            // Stopping at Length - 2 keeps i + 2 inside the array. For 256 bytes, the last i
            // checked is 253.
            for (int i = 0; i < _bytes.Length - 2; ++i)
            {
                if (_bytes[i] == 0)
                {
                    if (_bytes[i + 1] == 0 && _bytes[i + 2] == 0)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace Server
{
    /// <summary>
    /// State is kept between requests. ProcessMessage and SendUDP overwrite _message and _request,
    /// and UDPMessage reads _message, so it must run after one of them has parsed the current
    /// request.
    /// </summary>
    class Helper
    {
        private string directoryPath = "fsSaves";
        public bool loggedIn = false;
        private List<User> users = new List<User>();
        
        private List<string> files;
        
        private TcpClient _Mclient;
        private string _message;
        
        public byte[] _bytesSent;
        
        private string _response;
        private string _request;

        /// <summary>
        /// Process the message that was sent from the client and read the
        /// request that it sends through it
        /// </summary>
        /// <param name="_client"></param>
        /// <param name="_stream"></param>
        /// <param name="bytesReceived"></param>
        /// <param name="UserIP"></param>
        /// <param name="ServerIP"></param>
        /// <param name="port"></param>
        public void ProcessMessage(TcpClient _client, NetworkStream _stream, byte[] bytesReceived, string UserIP, IPAddress ServerIP, int port)
        {
            //convert the byte stream into a string so we can read it
            //like a text message
            _message = System.Text.Encoding.ASCII.GetString(bytesReceived, 0, bytesReceived.Length);

            //parse the first 3 indexes, this should contain the request
            _request = _message.Substring(0, 3);

            //set the TcpClient to what was passed into this function
            _Mclient = _client;

            //starting at index 4, read the rest of the message, if there is any
            _message = _message.Substring(Math.Min(4, _message.Length));

            //check what the request is and handle it here
            switch (_request)
            {
                //login request
                case "LIN":

                    //parse out the seperate user and pw string
                    string[] userPW = user_pw_Parse(_message);

                    //try and login the user
                    loggedIn = TryLogin(userPW[0], userPW[1]);

                    //if the user is logged in, create the User object, log the
                    //user into the ip they are using
                    if (loggedIn)
                    {
                        // Each successful login adds one User for that IP. Logging in twice from
                        // one IP adds two entries, and each LOT removes only one.
                        User _tempUser = new User();
                        _tempUser.LogOn(UserIP);
                        users.Add(_tempUser);
                    }

                    //set the respons to true or false, where true indicates the
                    //login was a success
                    _response = loggedIn.ToString();

                    //this is used to read the message back to the user. Each request
                    //has an invisible "sentinel" value at the end the client will
                    //treat to mean whats been transmitted is the entire info
                    _response += "`";

                    //convert the response into the byte array for transmission,
                    //send back the response to the client and break the switch
                    //statement
                    SendStream(_stream, System.Text.Encoding.ASCII.GetBytes(_response));
                    break;

                //logoff request
                case "LOT":

                    //same process as above
                    _response = TryLogout(UserIP).ToString();
                    // The reply is "True`" only if an entry for this IP was found and removed.
                    _response += "`";
                    SendStream(_stream, System.Text.Encoding.ASCII.GetBytes(_response));

                    break;

                //getting all the files on the server that are saved
                case "GFN":

                    //only a logged in user may see the files
                    if (!IsLoggedIn(UserIP))
                    {
                        // A client that is not logged in gets the same "False`" reply that a
                        // failed login gets.
                        SendStream(_stream, System.Text.Encoding.ASCII.GetBytes("False`"));
                        break;
                    }

                    //get all the filenames
                    string[] filenames = GetFileNames();

                    //put a | character after every file name
                    for(int i = 0; i < filenames.Length; ++i)
                    {
                        // With files a.txt and b.txt, the writes are "a.txt|" and "b.txt|`", so
                        // the client reads "a.txt|b.txt|`". An empty directory sends just "`".
                        filenames[i] += "|";
                    }

                    //put the sentinel char on the last file name, or send it alone
                    if (filenames.Length > 0)
                    {
                        filenames[filenames.Length - 1] += "`";
                    }
                    else
                    {
                        filenames = new string[] { "`" };
                    }

                    //send off the streams
                    for (int i = 0; i < filenames.Length; ++i)
                    {
                        SendStream(_stream, System.Text.Encoding.ASCII.GetBytes(filenames[i]));
                    }

                    break;

                case "UFS":

                    //reply whether a UDP response will follow
                    bool fileAvailable = UDPMessage(UserIP);
                    // This only says whether a datagram will follow. The file itself goes out
                    // through SendUDP, and only when the request began with 'U'.
                    string reply = fileAvailable.ToString() + "`";
                    SendStream(_stream, System.Text.Encoding.ASCII.GetBytes(reply));
                    break;
            }
        }

        /// <summary>
        /// Reports whether a UDP response is available: the user on that ip is
        /// logged in and the requested file is there and fits in one datagram
        /// (65507 bytes at most over IPv4).
        /// </summary>
        /// <param name="UserIP"></param>
        /// <returns></returns>
        public bool UDPMessage(string UserIP)
        {
            FileInfo file = new FileInfo(Path.Combine(directoryPath, _message));
            // 65507 is 65535, minus the 20-byte IPv4 header, minus the 8-byte UDP header.
            return IsLoggedIn(UserIP) && file.Exists && file.Length <= 65507;
        }

        /// <summary>
        /// this function sends the datagram streams, with the UserIP being the 
        /// clients ip address, the port the consistent port (80), and the 
        /// ServerIP are the used IP that is being listened on on the TCP server
        /// </summary>
        /// <param name="bts"></param>
        /// <param name="UserIP"></param>
        /// <param name="ServerIP"></param>
        /// <param name="port"></param>
        public void SendUDP(byte[] bts, string UserIP, IPAddress ServerIP, int port)
        {
            _message = System.Text.Encoding.ASCII.GetString(bts, 0, bts.Length);

            // The raw bytes are parsed again so that _message holds this request's file name
            // before UDPMessage checks it.
            _request = _message.Substring(0, 3);

            // Math.Min makes a message of exactly 3 characters give "" instead of throwing.
            _message = _message.Substring(Math.Min(4, _message.Length));

            //send only what UDPMessage reported as available
            if (!UDPMessage(UserIP))
            {
                // Checking again means no datagram is sent when the TCP reply said False.
                return;
            }
            byte[] fileBytes = GetFile(_message);

            IPEndPoint ipEndPoint = new IPEndPoint(ServerIP, port);
            IPEndPoint userEndpoint = new IPEndPoint(IPAddress.Parse(UserIP), port);
            // The socket is bound to the listening IP and port 80, so the datagram leaves from
            // that port and goes to the same port number on the client.
            UdpClient _UserClient = new UdpClient(ipEndPoint);

            _UserClient.Send(fileBytes, fileBytes.Length, userEndpoint);
            // Closing releases the bound port for the next request.
            _UserClient.Close();
        }

        /// <summary>
        /// This function sends off the response byte[] to the unique client that
        /// sent a message 
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="bytes"></param>
        private void SendStream(NetworkStream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            // Only the last write is kept. For GFN that is just the final name chunk.
            _bytesSent = bytes;
        }

        /// <summary>
        /// checks the user name and password
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pw"></param>
        /// <returns></returns>
        private bool TryLogin(string user, string pw)
        {
            if (user == "admin")
            {
                if (pw == "admin")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// find the corresponding User that is on the same IP as the client and
        /// logout from it.
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool TryLogout(string ip)
        {
            for (int i = 0; i < users.Count; ++i)
            {
                if (users[i].ipAdress == ip)
                {
                    // Only the first match is removed, so other entries for the same IP stay
                    // logged in.
                    users.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// checks whether a User is logged in on the client's ip
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool IsLoggedIn(string ip)
        {
            // Login is matched by client IP alone.
            return users.Any(u => u.ipAdress == ip);
        }

        /// <summary>
        /// this gets all the file names for every file in the "fsSaves" directory
        /// </summary>
        /// <returns></returns>
        private string[] GetFileNames()
        {
            // The relative path is resolved against the current working directory. GetFiles throws
            // if the directory is missing.
            var directory = new DirectoryInfo(directoryPath);
            var fileInfos = directory.GetFiles();
            string[] files = new string[fileInfos.Length];

            for(int i = 0; i < fileInfos.Length; ++i)
            {
                // Name holds only the file name, without the directory part.
                files[i] = fileInfos[i].Name;
            }

            return files;
        }

        /// <summary>
        /// get the file the client requested by name (n.txt, a.txt, etc)
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private byte[] GetFile(string FileName)
        {
            string basePath = Path.GetFullPath(directoryPath);
            // The trailing separator makes the prefix check compare whole directory names. For
            // example, "C:\app\fsSaves2\x" does not pass for base "C:\app\fsSaves".
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so "..\x" ends up outside the base path. A
            // rooted FileName replaces the base path entirely in Path.Combine.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, FileName));

            // The comparison ignores case, matching how Windows treats paths.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Requested file is outside the save directory.");
            }

            return File.ReadAllBytes(fullPath);
        }

        /// <summary>
        /// splits at the last | index found
        /// </summary>
        /// <param name="_msg"></param>
        /// <returns></returns>
        private string[] user_pw_Parse(string _msg)
        {
            // The split is at the last '|'. "a|b|c" gives "a|b" and "c", so a password cannot
            // contain '|'.
            int index = 0;
            int _size = _msg.Length;

            for (int i = 0; i < _size; ++i)
            {
                if(_msg[i] == '|')
                {
                    index = i;
                }
            }

            string[] userPW = new string[2];
            userPW[0] = _msg.Substring(0, index);
            // Math.Min keeps the start in range for an empty message, where index + 1 would be 1.
            userPW[1] = _msg.Substring(Math.Min(index+1, _size));

            return userPW;
        }
    }
}

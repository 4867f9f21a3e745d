using System;

namespace Server
{
    class User
    {
        public string ipAdress;
        public bool logIn;

        /// <summary>
        /// Records the client IP that later logout and login checks match against.
        /// </summary>
        public void LogOn(string ip)
        {
            ipAdress = ip;
            logIn = true;
        }

        public void CheckUser()
        {
            Console.WriteLine(ipAdress + " " + logIn.ToString());
        }
    }
}

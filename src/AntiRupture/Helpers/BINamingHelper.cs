using System;

namespace AntiRupture
{
    /// <summary>
    /// Endereços do ambiente do backend usado pelo app.
    /// </summary>
    public class BINamingHelper
    {
        private const string SERVER_ENVIRONMENT_VARIABLE = "ANTIRUPTURE_SERVER";
        private const string DEFAULT_SERVER = "http://localhost:5080";

        private static BINamingHelper instance;

        public BIEnvironment CurrentEnvironment { get; private set; }

        private BINamingHelper()
        {
            //Lendo o endereço do backend da variável de ambiente (ou o padrão).
            string server = Environment.GetEnvironmentVariable(SERVER_ENVIRONMENT_VARIABLE);

            if (String.IsNullOrWhiteSpace(server))
            {
                server = DEFAULT_SERVER;
            }

            CurrentEnvironment = new BIEnvironment(server);
        }

        public static BINamingHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new BINamingHelper();
            }
            return instance;
        }

        public class BIEnvironment
        {
            public BIEnvironment(string server)
            {
                Server = server;
            }

            /// <summary>
            /// Base address of the backend.
            /// </summary>
            public string Server { get; private set; }
        }
    }
}

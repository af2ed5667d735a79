using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmRembaBD.Tests
{
    /// <summary>
    /// Starts the built stand-in payroll service with mono on a free loopback port, keeps its
    /// output lines, and stops it by its own process id.
    /// </summary>
    public class ServicioPrueba : IDisposable
    {
        private Process proceso;
        private readonly List<string> lineas = new List<string>();

        public int Puerto { get; }
        public string Servidor => "127.0.0.1:" + Puerto;

        public ServicioPrueba()
        {
            Puerto = PuertoLibre();
            Iniciar();
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }

        public void Iniciar()
        {
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "PayrollServer", "bin", configuracion, "net48", "PayrollServer.exe"));
            lock (lineas) lineas.Clear();
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto) { RedirectStandardOutput = true } };
            proceso.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lineas) lineas.Add(e.Data); };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (Linea("Escuchando") == null) throw new InvalidOperationException("El servicio no inicio: " + exe);
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>
        /// Waits up to ten seconds for an output line that contains the text; null if none came.
        /// </summary>
        public string Linea(string texto)
        {
            for (int intento = 0; intento < 100; intento++)
            {
                lock (lineas)
                {
                    string linea = lineas.Find(l => l.Contains(texto));
                    if (linea != null) return linea;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose()
        {
            Detener();
        }
    }
}

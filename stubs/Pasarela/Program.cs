// Stand-in for the payment gateway (a server that cannot be had here): takes the POST form on 127.0.0.1 and answers the JSON that REST.SolvaTiaResponse reads.
using System;
using System.Globalization;
using System.Threading;
using Pasarela;

#region Arranque
// Uso: dotnet run --project stubs/Pasarela -- [puerto] [limite]
int puerto = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8085;
decimal limite = args.Length > 1 ? decimal.Parse(args[1], NumberStyles.Number, CultureInfo.InvariantCulture) : 1000m;

ServidorPasarela servidor = new ServidorPasarela(puerto, limite);
servidor.Registro += linea => Console.WriteLine(linea);
servidor.Iniciar();
Console.WriteLine("Pasarela escuchando en http://127.0.0.1:" + puerto + "/ (limite "
    + limite.ToString("0.00", CultureInfo.InvariantCulture) + ")");
#endregion

#region Espera
// Corre hasta Ctrl+C o hasta que maten el proceso.
ManualResetEvent fin = new ManualResetEvent(false);
Console.CancelKeyPress += (s, e) => { e.Cancel = true; fin.Set(); };
fin.WaitOne();
servidor.Detener();
#endregion

/*
 * Runs one connector end to end. It builds the connector from positional settings, prints
 * verification and error events, and connects over Ethernet. It then writes two users and one
 * template, feeds punches through axCZKEM1, reads users and log rows back as DataTables, and
 * disconnects.
 */
using System;
using System.Data;
using Connector = ZkNewDeviceConnectorForm.ZkNewDeviceConnectorForm;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            // The seventeen arguments line up in count and type with the DeviceConnection
            // constructor's parameters, where 4370 would be the port and the eighth value, 1, the
            // machine number.
            var device = new Connector("1", "Portaria", "Entrada", 0, "127.0.0.1", 4370, true, 1, true, true,
                false, "", false, false, false, false, 0);
            device.UserVerify += (s, e) => Console.WriteLine("Marcação: usuário {0} em {1}", e.UserId, e.DateTime);
            device.ErrorConnectingDevice += (s, e) => Console.WriteLine("Erro: " + e.Error);

            // Handlers are attached before this call so that events raised from here on are
            // printed.
            if (!device.ConnectEthernet())
                return;

            device.SetUserInfo(1, "Ana", "", 0, true, "4455", "", "");
            device.SetEnrollData(1, 0, 0, "TEMPLATE-DA-ANA", 0);
            device.SetUserInfo(2, "Bruno", "", 0, true, "", "", "");

            // O terminal de simulação (stubs/zkemkeeper) recebe uma marcação de cada usuário.
            device.axCZKEM1.Punch(1, 1, 0, 0);
            device.axCZKEM1.Punch(2, 15, 1, 0);
            device.CheckConnect();

            foreach (DataRow user in device.GetAllUserInfo().Rows)
                Console.WriteLine("Usuário {0}: {1}, cartão {2}, {3} digital(is)", user["EnrollNumber"], user["Name"],
                    user["CardNumber"], ((DataTable)user["Fingers"]).Rows.Count);

            foreach (DataRow record in device.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
                Console.WriteLine("Registro: usuário {0} em {1}", record["EnrollNumber"], record["DateTime"]);

            device.Disconnect();
        }
    }
}

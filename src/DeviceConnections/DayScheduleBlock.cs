using System;
using System.Collections;

namespace DeviceConnections
{
    public class DayScheduleBlock
    {
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Faixa de horário "block" (1 a 3) de cada dia, de domingo a sábado, no formato ZK: "HHmmHHmm" por dia.
        /// weekTimeZone: DayOfWeek -> ArrayList de DayScheduleBlock do dia, em ordem.
        /// </summary>
        public string GetTZStringZK(Hashtable weekTimeZone, int block)
        {
            var tzString = string.Empty;

            for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                var blocks = weekTimeZone[day] as ArrayList;

                if (blocks != null && blocks.Count >= block)
                {
                    var dayBlock = (DayScheduleBlock)blocks[block - 1];
                    tzString += dayBlock.StartTime.ToString("HHmm") + dayBlock.StopTime.ToString("HHmm");
                }
                else
                {
                    tzString += "00000000";
                }
            }

            return tzString;
        }
    }
}

using System;
using Cybevel.STSProcess;

namespace Example
{
    /// <summary>
    /// Rescales a reference and a measurement sweep of two channels of MPM 0 and prints their IL.
    /// The sweep logs a trigger every 0.1 nm from 1550 to 1551 nm, 100 DAQ samples apart; the MPM
    /// averages 0.25 ms, one power point per 25 DAQ samples at 100 kHz.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var sts = new ILSTS();
            Console.WriteLine("Make_Sweep_Wavelength_Table: " + sts.Make_Sweep_Wavelength_Table(1550, 1551, 0.1));
            Console.WriteLine("Make_Target_Wavelength_Table: " + sts.Make_Target_Wavelength_Table(1550, 1551, 0.25));
            Console.WriteLine("Set_Rescaling_Setting: " + sts.Set_Rescaling_Setting(RescalingMode.Freerun_SPU, 0.25, true));

            var triggers = new float[11];
            for (int i = 0; i < triggers.Length; i++) triggers[i] = 100 * i;

            // Reference: -2 dBm on channel 1, -3 dBm on channel 2, monitor at 1 V (0 dBm).
            for (int ch = 1; ch <= 2; ch++)
            {
                Console.WriteLine("Add_Ref_MPMData_CH " + ch + ": " + sts.Add_Ref_MPMData_CH(Fill(41, k => -1 - ch), Setting(ch)));
            }
            Console.WriteLine("Add_Ref_MonitorData: " + sts.Add_Ref_MonitorData(triggers, Fill(1001, i => 1), Setting(1)));
            Console.WriteLine("Cal_RefData_Rescaling: " + sts.Cal_RefData_Rescaling());

            // Measurement: channel 1 falls 0.04 dB per MPM point from -12 dBm, channel 2 stays at
            // -5.5 dBm, and the monitor has dropped to 0.5 V (-3.01 dBm).
            Console.WriteLine("Add_Meas_MPMData_CH 1: " + sts.Add_Meas_MPMData_CH(Fill(41, k => -12 - 0.04f * k), Setting(1)));
            Console.WriteLine("Add_Meas_MPMData_CH 2: " + sts.Add_Meas_MPMData_CH(Fill(41, k => -5.5f), Setting(2)));
            Console.WriteLine("Add_Meas_MonitorData: " + sts.Add_Meas_MonitorData(triggers, Fill(1001, i => 0.5f), Setting(1)));
            Console.WriteLine("Cal_MeasData_Rescaling: " + sts.Cal_MeasData_Rescaling());

            Console.WriteLine("Cal_IL: " + sts.Cal_IL());

            double[] wavelengths = null;
            sts.Get_Target_Wavelength_Table(ref wavelengths);
            for (int ch = 1; ch <= 2; ch++)
            {
                float[] il = null;
                Console.WriteLine("Get_IL_Data " + ch + ": " + sts.Get_IL_Data(ref il, Setting(ch)));
                for (int i = 0; i < il.Length; i++)
                {
                    Console.WriteLine("  " + wavelengths[i].ToString("F2") + " nm  IL " + il[i].ToString("F3") + " dB");
                }
            }
        }

        static STSDataStruct Setting(int channel)
        {
            return new STSDataStruct { MPMNumber = 0, SlotNumber = 0, ChannelNumber = channel, RangeNumber = 1, SOP = 0, SweepCount = 1 };
        }

        static float[] Fill(int length, Func<int, float> value)
        {
            var data = new float[length];
            for (int i = 0; i < length; i++) data[i] = value(i);
            return data;
        }
    }
}

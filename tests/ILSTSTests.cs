/*
 * Drive ILSTS through its call order: sweep and target wavelength tables, a rescaling mode,
 * reference and measurement power and monitor data, rescaling, then IL and its readback. Helpers
 * build settings and per-index arrays, and most tests check both return codes and values traced by
 * hand from the inputs. The merge tests load readings per range and check which range supplies
 * each point.
 */
using System;
using System.Linq;
using Cybevel.STSProcess;
using Xunit;

namespace STSProcess.Tests
{
    public class ILSTSTests
    {
        private const int BadInput = STSDLL.ERR_BAD_INPUT_PARAMETER;

        /// <summary>
        /// Only channel and SOP vary; MPM 0, slot 0, range 1 and one sweep stay fixed, so most
        /// loads differ only by channel or SOP.
        /// </summary>
        private static STSDataStruct Setting(int channel, int sop = 0)
        {
            return new STSDataStruct { MPMNumber = 0, SlotNumber = 0, ChannelNumber = channel, RangeNumber = 1, SOP = sop, SweepCount = 1 };
        }

        /// <summary>
        /// Each value is worked out in double and cast to float at the end.
        /// </summary>
        private static float[] Fill(int length, Func<int, double> value)
        {
            return Enumerable.Range(0, length).Select(i => (float)value(i)).ToArray();
        }

        /// <summary>
        /// Only the first count values are compared, to within 1e-4; a longer actual array passes.
        /// </summary>
        private static void AssertClose(Func<int, double> expected, float[] actual, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Assert.Equal(expected(i), actual[i], 1e-4);
            }
        }

        /// <summary>
        /// Sweep and target tables alike, so target i is MPM point i; with flat data the -0.5
        /// point offset changes nothing.
        /// </summary>
        private static ILSTS IdentitySweep()
        {
            var sts = new ILSTS();
            // 1550 to 1550.3 in steps of 0.1 gives four points, matching the four-value arrays the
            // tests that use this helper load.
            sts.Make_Sweep_Wavelength_Table(1550, 1550.3, 0.1);
            sts.Make_Target_Wavelength_Table(1550, 1550.3, 0.1);
            sts.Set_Rescaling_Setting(RescalingMode.Freerun_Referencemodule, 0.25, false);
            return sts;
        }

        [Fact]
        public void WavelengthTables()
        {
            var sts = new ILSTS();
            double[] table = null;
            // Both ends are kept: 1550 to 1551 in steps of 0.25 gives five points.
            Assert.Equal(0, sts.Make_Target_Wavelength_Table(1550, 1551, 0.25));
            sts.Get_Target_Wavelength_Table(ref table);
            Assert.Equal(new[] { 1550, 1550.25, 1550.5, 1550.75, 1551 }, table);
            // A start above the stop gives a descending table.
            Assert.Equal(0, sts.Make_Target_Wavelength_Table(1551, 1550, 0.5));
            sts.Get_Target_Wavelength_Table(ref table);
            Assert.Equal(new[] { 1551, 1550.5, 1550 }, table);
            // A table set directly is returned exactly as given.
            Assert.Equal(0, sts.Set_Target_Wavelength_Table(new[] { 1560.0, 1559.0 }));
            sts.Get_Target_Wavelength_Table(ref table);
            Assert.Equal(new[] { 1560.0, 1559.0 }, table);

            // A zero step and a single-point table are rejected in both Make and Set forms.
            Assert.Equal(BadInput, sts.Make_Target_Wavelength_Table(1550, 1551, 0));
            Assert.Equal(BadInput, sts.Make_Sweep_Wavelength_Table(1550, 1551, 0));
            Assert.Equal(BadInput, sts.Set_Target_Wavelength_Table(new[] { 1550.0 }));
            Assert.Equal(BadInput, sts.Set_Sweep_Wavelength_Table(new[] { 1550.0 }));

            // The target table above descends; an ascending sweep cannot be mapped onto it.
            Assert.Equal(0, sts.Set_Sweep_Wavelength_Table(new[] { 1559.0, 1560.0 }));
            // The second call gives the same rejection as the first.
            Assert.Equal(BadInput, sts.Cal_RefData_Rescaling());
            Assert.Equal(BadInput, sts.Cal_RefData_Rescaling());
        }

        [Theory]
        [InlineData(1550.0, 1551.0)]
        [InlineData(1551.0, 1550.0)]
        public void Freerun_SPU_RescalesAndCalculatesIL(double start, double stop)
        {
            var sts = new ILSTS();
            // The sweep table has 11 points and the target table 21, so each target falls on a
            // sweep point or halfway between two.
            Assert.Equal(0, sts.Make_Sweep_Wavelength_Table(start, stop, 0.1));
            Assert.Equal(0, sts.Make_Target_Wavelength_Table(start, stop, 0.05));
            Assert.Equal(0, sts.Set_Rescaling_Setting(RescalingMode.Freerun_SPU, 0.25, true));
            // Trigger i at DAQ sample 200 + 100 i; 25 DAQ samples per MPM point, so target j
            // (DAQ sample 200 + 50 j) is MPM point 2 j.
            var triggers = Fill(11, i => 200 + 100 * i);
            sts.Add_Ref_MPMData_CH(Fill(41, k => -12 - 0.1 * k), Setting(1));
            sts.Add_Ref_MPMData_CH(Fill(41, k => -3), Setting(2));
            // 1300 samples reach past the last trigger at DAQ sample 1200; each sample is 1 + s /
            // 1000, so the monitor rises steadily.
            sts.Add_Ref_MonitorData(triggers, Fill(1300, s => 1 + s / 1000.0), Setting(1));
            Assert.Equal(0, sts.Cal_RefData_Rescaling());
            sts.Add_Meas_MPMData_CH(Fill(41, k => -20), Setting(1));
            sts.Add_Meas_MPMData_CH(Fill(41, k => -8), Setting(2));
            sts.Add_Meas_MonitorData(triggers, Fill(1300, s => 0.5), Setting(1));
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());

            // The -0.5 point offset averages each MPM point with the one before it.
            Func<int, double> refPower = j => j == 0 ? -12 : -11.95 - 0.2 * j;
            // Target j is DAQ sample 200 + 50 j, where the monitor reads 1.2 + 0.05 j, and the
            // expected value is that reading as 10 log10; j = 0 gives about 0.792.
            Func<int, double> refMonitor = j => 10 * Math.Log10(1.2 + 0.05 * j);
            // The flat 0.5 monitor is about -3.010 at every target.
            double measMonitor = 10 * Math.Log10(0.5);
            float[] power = null, monitor = null;
            Assert.Equal(0, sts.Get_Ref_RawData(Setting(1), ref power, ref monitor));
            // One value per target point.
            Assert.Equal(21, power.Length);
            // Target j is MPM point 2 j, averaged with point 2 j - 1: (-12 - 0.2 j - 12 - 0.2 j +
            // 0.1) / 2 = -11.95 - 0.2 j; j = 0 has no earlier point and stays -12.
            AssertClose(refPower, power, 21);
            AssertClose(refMonitor, monitor, 21);
            Assert.Equal(0, sts.Get_Meas_RawData(Setting(2), ref power, ref monitor));
            AssertClose(j => -8, power, 21);
            AssertClose(j => measMonitor, monitor, 21);

            Assert.Equal(0, sts.Cal_IL());
            float[] il = null;
            Assert.Equal(0, sts.Get_IL_Data(ref il, Setting(1)));
            // IL is measured minus reference power, less the monitor drift; at j = 0 it is -20 +
            // 12 - (-3.010 - 0.792), about -4.198.
            AssertClose(j => -20 - refPower(j) - (measMonitor - refMonitor(j)), il, 21);
            Assert.Equal(0, sts.Get_IL_Data(ref il, Setting(2)));
            // Channel 2 has flat powers, -8 measured against -3 reference, so only the monitor
            // drift varies with j.
            AssertClose(j => -8 + 3 - (measMonitor - refMonitor(j)), il, 21);
        }

        [Theory]
        [InlineData(RescalingMode.Freerun_Referencemodule, new[] { -12, -12.025, -12.05 }, new[] { 0, 0.025, 0.05 })]
        [InlineData(RescalingMode.Freerun_TSLMonitor, new[] { -12.05, -12.15, -12.25 }, new[] { 0, 0.05, 0.1 })]
        public void MPMMonitorModes_Rescale(RescalingMode mode, double[] powers, double[] monitors)
        {
            // Target j is sweep point j / 2. The reference module shifts both power and monitor by
            // -0.5 point; the TSL monitor shifts only the power and takes its index from the
            // monitor's trigger indexes (2 i + 1, so point j + 1).
            var sts = new ILSTS();
            sts.Make_Sweep_Wavelength_Table(1550, 1551, 0.1);
            sts.Make_Target_Wavelength_Table(1550, 1551, 0.05);
            sts.Set_Rescaling_Setting(mode, 0.25, false);
            // Trigger i sits at index 2 i + 1.
            var triggers = Fill(11, i => 2 * i + 1);
            // In TSL mode target 0 uses point 1 less half a point, the mean of -12 and -12.1, so
            // -12.05; target 2 gives -12.25.
            sts.Add_Ref_MPMData_CH(Fill(25, k => -12 - 0.1 * k), Setting(1));
            sts.Add_Ref_MonitorData(triggers, Fill(25, k => 0.1 * k), Setting(1));
            Assert.Equal(0, sts.Cal_RefData_Rescaling());
            sts.Add_Meas_MPMData_CH(Fill(25, k => -12 - 0.1 * k), Setting(1));
            sts.Add_Meas_MonitorData(triggers, Fill(25, k => 0.1 * k), Setting(1));
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());

            float[] power = null, monitor = null;
            Assert.Equal(0, sts.Get_Ref_RawData(Setting(1), ref power, ref monitor));
            AssertClose(j => powers[j], power, 3);
            // The expected monitors are the linear 0.1 k values, not the 10 log10 form the SPU
            // test expects.
            AssertClose(j => monitors[j], monitor, 3);
            Assert.Equal(0, sts.Get_Meas_RawData(Setting(1), ref power, ref monitor));
            AssertClose(j => powers[j], power, 3);
            AssertClose(j => monitors[j], monitor, 3);
            // Identical reference and measurement data must still give a valid IL.
            Assert.Equal(0, sts.Cal_IL());
        }

        [Fact]
        public void SingleSweepIL_AndItsErrors()
        {
            var sts = new ILSTS();
            float[] il = null;
            // Measurement raw data loaded with no reference.
            sts.Add_Meas_Rawdata(new float[] { -12, -13, -14 }, new float[] { 0.5f, 0, 0 });
            Assert.Equal((int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND, sts.Cal_IL(ref il));

            // A two-point reference against three measured points.
            sts.Add_Ref_Rawdata(new float[] { -2, -2 }, new float[] { 0, 0 }, Setting(1));
            Assert.Equal((int)ReturnValue.ERROR_ILCALCUATION_MISMATCH_REF, sts.Cal_IL(ref il));

            sts.Add_Ref_Rawdata(new float[] { -2, -2, -4 }, new float[] { 0, 1, 0 }, Setting(1));
            Assert.Equal(0, sts.Cal_IL(ref il));
            // Power differences are -10, -11, -10 and the monitor differences 0.5, -1, 0;
            // subtracting gives -10.5, -10, -10.
            Assert.Equal(new float[] { -10.5f, -10, -10 }, il);

            sts.Clear_Measdata();
            sts.Add_Meas_MPMData_CH(new float[] { -12, -13, -14 }, Setting(1));
            // After clearing, power loaded per channel with no raw data makes this overload return
            // ERROR_POWER_DATA.
            Assert.Equal((int)ReturnValue.ERROR_POWER_DATA, sts.Cal_IL(ref il));
        }

        /// <summary>
        /// Every monitor of range r holds r, so a merged monitor shows whose range it came from.
        /// </summary>
        private static int Merge(ILSTS sts, Module_Type type, int[] ranges, float[,] powers)
        {
            var monitors = new float[ranges.Length, powers.GetLength(1)];
            for (int r = 0; r < ranges.Length; r++)
            {
                for (int i = 0; i < powers.GetLength(1); i++) monitors[r, i] = r;
            }
            Assert.Equal(0, sts.Add_Meas_Rawdata_for_Merge(powers, monitors, ranges));
            return sts.Cal_IL_Merge(type);
        }

        [Fact]
        public void MergedIL_TakesEachRangeBelowItsThreshold()
        {
            var sts = new ILSTS();
            // A four-point all-zero reference makes the merged IL equal the chosen range's power.
            sts.Add_Ref_Rawdata(new float[4], new float[4], Setting(1));
            var merge = new STSDataStructForMerge { MPMNumber = 0, SlotNumber = 0, ChannelNumber = 1, SOP = 0 };
            // Rows are ranges 1 to 3; columns are the four points.
            var powers = new float[,] { { 0, -5, -15, -5 }, { 4, -6, -14, -25 }, { 3, -7, -13, -24 } };
            float[] il = null;

            // MPM_211: range 2 below 0 dBm, range 3 below -10 dBm; the monitor stays range 1's (0).
            Assert.Equal(0, Merge(sts, Module_Type.MPM_211, new[] { 1, 2, 3 }, powers));
            Assert.Equal(0, sts.Get_IL_Merge_Data(ref il, merge));
            // Point 1: -5 is below 0, so range 2 gives -6, not below -10. Point 2: -15 sends it to
            // range 2, whose -14 is below -10, so range 3 gives -13. Point 3 likewise reaches -24.
            Assert.Equal(new float[] { 0, -6, -13, -24 }, il);

            // MPM_10: range 2 below -2 dBm, range 3 below -14 dBm.
            Assert.Equal(0, Merge(sts, Module_Type.MPM_10, new[] { 1, 2, 3 }, powers));
            Assert.Equal(0, sts.Get_IL_Merge_Data(ref il, merge));
            // Point 2 stays at range 2: -14 is not below -14, so the threshold is strict.
            Assert.Equal(new float[] { 0, -6, -14, -24 }, il);

            merge.ChannelNumber = 2;
            // Channel 2 was never loaded, so -1 is expected.
            Assert.Equal(-1, sts.Get_IL_Merge_Data(ref il, merge));

            var twoRanges = new float[,] { { -5, -5, -5, -5 }, { -6, -6, -6, -6 } };
            // A value outside the module types fails.
            Assert.Equal((int)ReturnValue.ERROR, Merge(sts, (Module_Type)99, new[] { 1, 2 }, twoRanges));
            // MPM_213 with ranges 1 and 5 fails.
            Assert.Equal((int)ReturnValue.ERROR, Merge(sts, Module_Type.MPM_213, new[] { 1, 5 }, twoRanges));
        }

        [Fact]
        public void MergedIL_For2SOP_SharesSOP0RangesAboveSOP1()
        {
            var sts = IdentitySweep();
            // Readings are indexed by SOP and range; all four points share each reading.
            var readings = new[,] { { -5, -6 }, { -7, -8 }, { -9, -10 } };
            for (int sop = 0; sop < 3; sop++)
            {
                // SOPs 0 to 2 each get a zero reference.
                sts.Add_Ref_Rawdata(new float[4], new float[4], Setting(1, sop));
                for (int range = 1; range <= 2; range++)
                {
                    var setting = Setting(1, sop);
                    setting.RangeNumber = range;
                    sts.Add_Meas_MPMData_CH(Fill(4, i => readings[sop, range - 1]), setting);
                }
                // Monitor triggers at 0 to 3 and a zero monitor for each SOP.
                sts.Add_Meas_MonitorData(Fill(4, i => i), new float[4], Setting(1, sop));
            }
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());

            Assert.Equal(0, sts.Cal_IL_Merge_for_2SOP(Module_Type.MPM_211));
            float[] il = null;
            // SOP 0 and SOP 1 drop below 0 dBm into range 2, giving -6 and -8; SOP 2 expects SOP
            // 0's -6, not its own -10.
            var expected = new[] { -6f, -8f, -6f };
            for (int sop = 0; sop < 3; sop++)
            {
                var merge = new STSDataStructForMerge { MPMNumber = 0, SlotNumber = 0, ChannelNumber = 1, SOP = sop };
                Assert.Equal(0, sts.Get_IL_Merge_Data(ref il, merge));
                Assert.Equal(Enumerable.Repeat(expected[sop], 4), il);
            }
        }

        [Fact]
        public void GetData_ReportsMissingAndUnrescaledData()
        {
            var sts = IdentitySweep();
            // Monitor lookup needs only the MPM number and sweep count.
            var monitorSetting = new STSMonitorStruct { MPMNumber = 0, SweepCount = 1 };
            float[] power = null, monitor = null;
            // With nothing loaded, reference getters return -1110 and measurement getters -1113.
            Assert.Equal(-1110, sts.Get_Ref_RawData(Setting(1), ref power, ref monitor));
            Assert.Equal(-1110, sts.Get_Ref_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(-1110, sts.Get_Ref_Monitor_Rawdata(Setting(1), ref monitor));
            Assert.Equal(-1113, sts.Get_Meas_RawData(Setting(1), ref power, ref monitor));
            Assert.Equal(-1113, sts.Get_Meas_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(-1113, sts.Get_Meas_Monitor_Rawdata(monitorSetting, ref monitor));

            sts.Add_Ref_MPMData_CH(new float[4], Setting(1));
            sts.Add_Meas_MPMData_CH(new float[4], Setting(1));
            sts.Add_Meas_MonitorData(Fill(4, i => i), new float[] { 1, 1, 1, 1 }, Setting(1));
            // Once data is loaded but not yet rescaled, the codes become -1111 and -1114.
            Assert.Equal(-1111, sts.Get_Ref_RawData(Setting(1), ref power, ref monitor));
            Assert.Equal(-1111, sts.Get_Ref_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(-1114, sts.Get_Meas_RawData(Setting(1), ref power, ref monitor));
            Assert.Equal(-1114, sts.Get_Meas_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(-1114, sts.Get_Meas_Monitor_Rawdata(monitorSetting, ref monitor));

            // MPM 3 has no monitor, so the monitor of MPM 0 is handed back.
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());
            monitorSetting.MPMNumber = 3;
            Assert.Equal(0, sts.Get_Meas_Monitor_Rawdata(monitorSetting, ref monitor));
            Assert.Equal(new float[] { 1, 1, 1, 1 }, monitor);

            // The monitor was rescaled in another mode and holds no TSL index, so new power in
            // TSL mode is left unrescaled.
            sts.Set_Rescaling_Setting(RescalingMode.Freerun_TSLMonitor);
            sts.Add_Meas_MPMData_CH(new float[4], Setting(1));
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());
            // The new, unrescaled power replaced the rescaled one, so -1114 comes back.
            Assert.Equal(-1114, sts.Get_Meas_Power_Rawdata(Setting(1), ref power));
        }

        [Fact]
        public void SlotLoading_AndClearing()
        {
            var sts = IdentitySweep();
            // Row 1 becomes channel 1 and row 2 channel 2, as the loop below checks.
            var rows = new float[,] { { -1, -1, -1, -1 }, { -2, -2, -2, -2 } };
            var slot = new STSDataStructForSlot { MPMNumber = 0, SlotNumber = 0, RangeNumber = 1, SOP = 0, SweepCount = 1 };
            Assert.Equal(0, sts.Add_Ref_MPMData_Slot(rows, slot));
            Assert.Equal(0, sts.Add_Meas_MPMData_Slot(rows, slot));
            sts.Add_Ref_MonitorData(Fill(4, i => i), new float[4], Setting(1));
            sts.Add_Meas_MonitorData(Fill(4, i => i), new float[4], Setting(1));
            Assert.Equal(0, sts.Cal_RefData_Rescaling());
            Assert.Equal(0, sts.Cal_MeasData_Rescaling());

            float[] power = null;
            for (int ch = 1; ch <= 2; ch++)
            {
                Assert.Equal(0, sts.Get_Ref_Power_Rawdata(Setting(ch), ref power));
                Assert.Equal(Enumerable.Repeat((float)-ch, 4), power);
                Assert.Equal(0, sts.Get_Meas_Power_Rawdata(Setting(ch), ref power));
                Assert.Equal(Enumerable.Repeat((float)-ch, 4), power);
            }

            // Clearing reference channel 1 leaves channel 2.
            Assert.Equal(0, sts.Clear_Refdata(Setting(1)));
            Assert.Equal(-1110, sts.Get_Ref_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(0, sts.Get_Ref_Power_Rawdata(Setting(2), ref power));
            // Clear_Measdata takes no setting and removes every measured channel.
            Assert.Equal(0, sts.Clear_Measdata());
            Assert.Equal(-1113, sts.Get_Meas_Power_Rawdata(Setting(1), ref power));
            Assert.Equal(-1113, sts.Get_Meas_Power_Rawdata(Setting(2), ref power));

            // An undefined mode makes both rescalings return -30.
            sts.Set_Rescaling_Setting((RescalingMode)9);
            Assert.Equal(-30, sts.Cal_RefData_Rescaling());
            Assert.Equal(-30, sts.Cal_MeasData_Rescaling());
        }
    }
}

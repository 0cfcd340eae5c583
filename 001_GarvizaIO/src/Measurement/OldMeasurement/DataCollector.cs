/*
 * Starts and stops measurement threads per configuration as a lazily created single instance that
 * overrides the DataHandler start and stop hooks. startMeasure opens each distinct connection
 * once, gives it a MeasureThread and records the threads under the configuration. stopMeasure
 * signals those threads, waits briefly, aborts any still running, closes their connections and
 * drops the entry. Starting a configuration again before stopping it throws on the dictionary Add.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Garviza.IO.Measurement.OldMeasurement {
    /// <summary>
    /// 仪器数据收集管理；
    /// 一个现场采集模块服务；
    /// 参考：
    /// （1）https://msdn.microsoft.com/en-us/library/8bs2ecf4(v=vs.110).aspx；
    /// （2）用flag实现多线程方式控制自定义的线程；
    /// </summary>
    public class DataCollector : DataHandler {
        public static DataCollector Instance {
            get {
                if (DataCollector.instance == null) {
                    DataCollector.instance = new DataCollector();
                } // end if
                return DataCollector.instance;
            } // end get
        } // end property Instance

        /// <summary>
        /// Counts the inherited registered configurations whose LockingMeasure flag is set.
        /// </summary>
        public int LockingMeasures {
            get {
                int count = 0;
                foreach (MeasureConfig mc in this.regMeasuresConfigs) {
                    if (mc.LockingMeasure) { ++count; } // end if
                } // end foreach
                return count;
            } // end get
        } // end property LockingMeasures
        private static DataCollector instance;
        private readonly Dictionary<MeasureConfig, List<MeasureThread>> measureThreads;

        private DataCollector() {
            this.measureThreads = new Dictionary<MeasureConfig, List<MeasureThread>>();
        } // end refCons

        protected override void startMeasure(MeasureConfig mc) {
            List<MeasureThread> mts = new List<MeasureThread>();
            List<String> ns = new List<String>();
            foreach (IConnection ms in mc.Connections) {
                // Connections are deduplicated by name, so names A, B, A give two open calls and
                // two threads.
                if (ns.IndexOf(ms.Connection.Name) < 0) {
                    ns.Add(ms.Connection.Name);
                    ms.Connection.open(mc);
                    mts.Add(new MeasureThread(mc, ms.Connection));
                } // end if
            } // end foreach
            // Each thread is added to the stored list only after its startMeasure call returns.
            this.measureThreads.Add(mc, new List<MeasureThread>());
            foreach (MeasureThread mt in mts) {
                mt.startMeasure();
                this.measureThreads[mc].Add(mt);
            } // end foreach
        } // end method startMeasure

        protected override void stopMeasure(MeasureConfig mc) {
            try {
                int counter = 0;
                foreach (MeasureThread mt in this.measureThreads[mc]) {
                    mt.stopMeasure();
                } // end foreach
                foreach (MeasureThread mt in this.measureThreads[mc]) {
                    counter = 0;
                    // Polls every 15 ms up to Connections.Count * 2 + 1 times; with 3 connections
                    // that is 7 polls, about 105 ms, before aborting.
                    while (mt.State != ThreadState.Stopped && counter <= mc.Connections.Count * 2) {
                        Thread.Sleep(15); ++counter;
                    } // end while
                    if (mt.State != ThreadState.Stopped) {
                        mt.AbortMeasure();
                    } // end if
                } // end foreach
                foreach (MeasureThread mt in this.measureThreads[mc]) {
                    mt.Com.close(mc);
                } // end foreach
                this.measureThreads[mc].Clear();
            } catch (KeyNotFoundException) {
                return;
            } finally {
                this.measureThreads.Remove(mc);
            } // end try
        } // end method stopMeasure
    } // end class DataCollector
} // end namespace Garviza.IO.Measurement.OldMeasurement

namespace Garviza.IO.Measurement.OldMeasurement {
    using System.Collections.Generic;
    /// <summary>
    /// 测量数据固化服务；
    /// 是一个现场采集数据的持续服务；
    /// </summary>
    public class DataPersistent : DataHandler {
        public static DataPersistent Instance {
            get {
                if (DataPersistent.instance == null) {
                    DataPersistent.instance = new DataPersistent();
                } // end if
                return DataPersistent.instance;
            } // end get
        } // end property Instance
        private static DataPersistent instance;
        private readonly Dictionary<MeasureConfig, List<IMeasurePersistent>> saver;

        private DataPersistent() {
            this.saver = new Dictionary<MeasureConfig, List<IMeasurePersistent>>();
        } // end refCons

        /// <summary>
        /// A saver already registered for this configuration is not added twice. Adding a saver
        /// does not start it.
        /// </summary>
        public void addSaver(MeasureConfig mc, IMeasurePersistent measureSaver) {
            if (!this.saver.ContainsKey(mc)) {
                this.saver.Add(mc, new List<IMeasurePersistent>());
            } // end if
            if (!this.saver[mc].Contains(measureSaver)) {
                this.saver[mc].Add(measureSaver);
            } // end if
        } // end method addSaver

        /// <summary>
        /// Drops the configuration once its last saver goes, so start and stop skip it. Removal
        /// does not call EndAutoSave.
        /// </summary>
        public void removeSaver(MeasureConfig mc, IMeasurePersistent measureSaver) {
            if (this.saver.ContainsKey(mc)) {
                if (this.saver[mc].Contains(measureSaver)) {
                    this.saver[mc].Remove(measureSaver);
                } // end if
                if (this.saver[mc].Count == 0) {
                    this.saver.Remove(mc);
                } // end if
            } // end if
        } // end method removeSaver

        /// <summary>
        /// Drops every saver of the configuration without ending their auto-save.
        /// </summary>
        public void removeSaver(MeasureConfig mc) {
            if (this.saver.ContainsKey(mc)) {
                this.saver.Remove(mc);
            } // end if
        } // end method removeSaver

        /// <summary>
        /// Configurations with no savers are skipped. Only savers registered at start begin
        /// auto-saving.
        /// </summary>
        protected override void startMeasure(MeasureConfig mc) {
            if (this.saver.ContainsKey(mc)) {
                foreach (IMeasurePersistent p in this.saver[mc]) {
                    p.StartAutoSave();
                } // end foreach
            } // end if
        } // end method startMeasure

        /// <summary>
        /// Ends auto-save only for savers registered now, not those removed since start.
        /// </summary>
        protected override void stopMeasure(MeasureConfig mc) {
            if (this.saver.ContainsKey(mc)) {
                foreach (IMeasurePersistent p in this.saver[mc]) {
                    p.EndAutoSave();
                } // end foreach
            } // end if
        } // end method stopMeasure
    } // end class DataPersistent
} // end namespace Garviza.IO.Measurement.OldMeasurement

using System.Collections.Generic;

namespace Garviza.IO.Measurement.OldMeasurement
{
    /// <summary>
    /// Holds the registered configs for subclasses that start and stop acquisition. The list is
    /// locked only for the add, remove and clear; startMeasure and stopMeasure run outside the
    /// lock.
    /// </summary>
    public abstract class DataHandler
    {
        protected List<MeasureConfig> regMeasuresConfigs;

        public DataHandler()
        {
            regMeasuresConfigs = new List<MeasureConfig>();
        }

        public void registerMeasureConfig(MeasureConfig mc)
        {
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Add(mc);
            }
            startMeasure(mc);
        }

        protected abstract void startMeasure(MeasureConfig mc);

        public void unregisterMeasureConfig(MeasureConfig mc)
        {
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Remove(mc);
            }
            stopMeasure(mc);
        }

        public void unregisterAllMeasureConfigs()
        {
            // Every config is stopped before the list is cleared. A copy taken under the lock is
            // walked, so a config registered or unregistered meanwhile does not break the walk.
            MeasureConfig[] configs;
            lock (regMeasuresConfigs)
            {
                configs = regMeasuresConfigs.ToArray();
            }
            foreach (var m in configs)
            {
                stopMeasure(m);
            }
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Clear();
            }
        }
        protected abstract void stopMeasure(MeasureConfig mc);
    }
}

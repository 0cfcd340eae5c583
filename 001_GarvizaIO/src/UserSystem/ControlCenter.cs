/*
 * Keeps one lazily created, shared ControlCenter whose MeasureConfigs list gathers every config
 * made through CreateMeasureConfig; each new config is added to that list before being returned.
 */
using System.Collections.Generic;
using Garviza.IO.Measurement.OldMeasurement;

namespace Garviza.IO.UserSystem
{
    public class ControlCenter
    {
        private static ControlCenter _instance;
        public static ControlCenter Instance { get { return _instance ?? (_instance = new ControlCenter()); } }

        public List<MeasureConfig> MeasureConfigs { get; set; }

        private ControlCenter()
        {
            MeasureConfigs = new List<MeasureConfig>();
        }

        public MeasureConfig CreateMeasureConfig()
        {
            MeasureConfig measureConfig = new MeasureConfig();
            // Because MeasureConfigs has a public setter, assigning a new list drops earlier
            // configs from Instance.
            MeasureConfigs.Add(measureConfig);
            return measureConfig;
        }
    }
}

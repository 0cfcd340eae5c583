/*
 * Deserialization target for the measurement JSON: definition, device and unit ids plus the array
 * of timed values.
 */
namespace InterpolationExample
{
    public class Rootobject
    {
        public int measurementDefinitionId { get; set; }
        public int deviceId { get; set; }

        public Value[] values { get; set; }

        public int unitId { get; set; }
    }
}

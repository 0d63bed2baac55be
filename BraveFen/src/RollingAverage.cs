namespace BraveFen {
    /// <summary>
    /// Average of the last sampleCount values added (of all of them while fewer were added).
    /// </summary>
    public class RollingAverage {
        private float[] samples;
        private int count;
        private int next;

        public RollingAverage(int sampleCount) {
            samples = new float[sampleCount];
        }

        public void AddValue(float value) {
            samples[next] = value;
            next = (next + 1) % samples.Length;
            if (count < samples.Length) count++;
        }

        public float AverageValue {
            get {
                float sum = 0;
                for (int i = 0; i < count; i++) sum += samples[i];
                return (count == 0) ? 0 : sum / count;
            }
        }
    }
}

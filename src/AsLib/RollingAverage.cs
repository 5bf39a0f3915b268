/*
 * Keeps the last N values in a ring with a running sum, so adding a value and reading the average
 * each take constant time.
 */
namespace AsLib
{
    /// <summary>
    /// Average of the most recent values added.
    /// </summary>
    public class RollingAverage
    {
        float[] sampleValues;
        int sampleCount;
        int currentPosition;
        float valueSum;

        public RollingAverage(int sampleCount)
        {
            sampleValues = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {
            if (sampleCount < sampleValues.Length)
            {
                sampleCount++;
            }
            else
            {
                // A full ring drops the value about to be overwritten from the sum; with slots 1,
                // 2, 3 (sum 6), adding 4 gives sum 9 and average 3.
                valueSum -= sampleValues[currentPosition];
            }
            valueSum += newValue;
            sampleValues[currentPosition] = newValue;
            currentPosition = (currentPosition + 1) % sampleValues.Length;
        }

        public float AverageValue
        {
            get { return (sampleCount == 0) ? 0 : valueSum / sampleCount; }
        }
    }
}

using System.Collections.Generic;
using System.IO;

namespace Mirage
{
    /// <summary>
    /// The model of one track: the mean vector and the covariance matrix of its MFCC frames.
    /// </summary>
    public class Scms
    {
        float[] mean;
        float[,] covariance;

        public Scms(List<float[]> frames)
        {
            int dim = frames[0].Length;
            mean = new float[dim];
            covariance = new float[dim, dim];
            foreach (float[] frame in frames)
            {
                for (int i = 0; i < dim; i++)
                {
                    mean[i] += frame[i] / frames.Count;
                }
            }
            foreach (float[] frame in frames)
            {
                for (int i = 0; i < dim; i++)
                {
                    for (int j = 0; j < dim; j++)
                    {
                        covariance[i, j] += (frame[i] - mean[i]) * (frame[j] - mean[j]) / (frames.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The dimension, then the mean, then the covariance row by row.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(mean.Length);
                foreach (float value in mean)
                {
                    writer.Write(value);
                }
                foreach (float value in covariance)
                {
                    writer.Write(value);
                }
            }
            return stream.ToArray();
        }
    }
}

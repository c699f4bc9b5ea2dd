using System;
using System.Collections.Generic;
using System.IO;
using NLayer;
using NWaves.Audio;
using NWaves.FeatureExtractors;
using NWaves.FeatureExtractors.Options;

namespace Mirage
{
    public class Mir
    {
        const int Coefficients = 20;

        /// <summary>
        /// Models the timbre of an MP3 or WAV file from MFCC frames of its one-channel mix; null
        /// when the file can't be decoded or gives too few frames for a model.
        /// </summary>
        public static Scms Analyze(string file)
        {
            try
            {
                List<float> samples = new List<float>();
                int samplingRate;
                if (Path.GetExtension(file).ToLowerInvariant() == ".mp3")
                {
                    using (MpegFile mp3 = new MpegFile(file))
                    {
                        samplingRate = mp3.SampleRate;
                        float[] buffer = new float[4096 * mp3.Channels];
                        int read;
                        while ((read = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i + mp3.Channels <= read; i += mp3.Channels)
                            {
                                float sum = 0;
                                for (int c = 0; c < mp3.Channels; c++)
                                {
                                    sum += buffer[i + c];
                                }
                                samples.Add(sum / mp3.Channels);
                            }
                        }
                    }
                }
                else
                {
                    using (FileStream stream = File.OpenRead(file))
                    {
                        WaveFile wave = new WaveFile(stream);
                        samplingRate = wave.WaveFmt.SamplingRate;
                        samples.AddRange(wave[Channels.Average].Samples);
                    }
                }

                MfccOptions options = new MfccOptions();
                options.SamplingRate = samplingRate;
                options.FeatureCount = Coefficients;
                List<float[]> frames = new MfccExtractor(options).ComputeFrom(samples.ToArray());
                if (frames.Count <= Coefficients)
                {
                    return null;
                }
                return new Scms(frames);
            }
            catch (Exception)
            {
                // Not a file it can decode, or shorter than one MFCC frame.
                return null;
            }
        }
    }
}

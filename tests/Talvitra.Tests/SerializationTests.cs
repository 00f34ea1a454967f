/*
 * Round-trips an object holding a string, an int and a TASerializableDictionary through
 * TASerializer, once as an XML string and once as a file, and checks that every value comes back.
 */
using System.IO;
using Talvitra.Serialization;
using Xunit;

namespace Talvitra.Tests
{
    public class SerializationTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public TASerializableDictionary<string, int> Scores { get; set; }
        }

        private static Sample NewSample()
        {
            var sample = new Sample { Name = "probe", Count = 3, Scores = new TASerializableDictionary<string, int>() };
            sample.Scores.Add("a", 1);
            sample.Scores.Add("b", 2);
            return sample;
        }

        private static void AssertSame(Sample expected, object actual)
        {
            // Fails unless the result is exactly a Sample.
            var sample = Assert.IsType<Sample>(actual);
            Assert.Equal(expected.Name, sample.Name);
            Assert.Equal(expected.Count, sample.Count);
            // xUnit compares the dictionaries entry by entry, so keys and values must both
            // survive.
            Assert.Equal(expected.Scores, sample.Scores);
        }

        [Fact]
        public void StringRoundTrip()
        {
            var sample = NewSample();
            var plain = TASerializer.SerializeToXml(sample);
            // The flag adds the xsi namespace declarations; both forms must deserialize.
            var withNamespaces = TASerializer.SerializeToXml(sample, true);
            Assert.DoesNotContain("xmlns:xsi", plain);
            Assert.Contains("xmlns:xsi", withNamespaces);

            AssertSame(sample, TASerializer.DeserializeFromXml(plain, typeof(Sample)));
            AssertSame(sample, TASerializer.DeserializeFromXml(withNamespaces, typeof(Sample)));
        }

        [Fact]
        public void FileRoundTrip()
        {
            // GetTempFileName creates an empty file, which the serializer overwrites and the
            // finally block deletes.
            var file = Path.GetTempFileName();
            try
            {
                var sample = NewSample();
                TASerializer.SerializeToXmlFile(file, sample, true);
                AssertSame(sample, TASerializer.DeserializeFromXmlFile(file, typeof(Sample)));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// The media's suite definition (bin/suite.dat): its products.
    /// </summary>
    [DataContract]
    public class MediaSuiteDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public List<MediaProductDefinition> SuiteContents { get; set; }
    }

    /// <summary>
    /// A product on the media: its main package, the feeds to install it from and the pinned dependencies.
    /// </summary>
    [DataContract]
    public class MediaProductDefinition
    {
        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public string PackageVersion { get; set; }

        [DataMember]
        public string Architecture { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public string MajorVersion { get; set; }

        [DataMember]
        public List<MediaFeedDefinition> Feeds { get; set; }

        [DataMember]
        public List<MediaPackageDefinition> Dependencies { get; set; }

        [DataMember]
        public bool CheckBoxDisabled { get; set; }

        [DataMember]
        public bool Preselect { get; set; }

        [DataMember]
        public bool ForceVersion { get; set; }
    }

    /// <summary>
    /// A feed; a path on the media is relative to bin ("../feeds/name").
    /// </summary>
    [DataContract]
    public class MediaFeedDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// A package pinned by a product.
    /// </summary>
    [DataContract]
    public class MediaPackageDefinition
    {
        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public string PackageVersion { get; set; }

        [DataMember]
        public string Architecture { get; set; }
    }

    /// <summary>
    /// Reads a media suite definition, with the feed paths on the media made absolute.
    /// </summary>
    public static class MediaSuiteReader
    {
        public static MediaSuiteDefinition ReadSuite(string suiteFile, PackageManager packageManager)
        {
            MediaSuiteDefinition suite;
            try
            {
                using (var stream = File.OpenRead(suiteFile))
                {
                    suite = (MediaSuiteDefinition)new DataContractJsonSerializer(typeof(MediaSuiteDefinition)).ReadObject(stream);
                }
            }
            catch (System.Exception e)
            {
                throw new InvalidInstallerException(packageManager, e);
            }

            var binDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(suiteFile));
            foreach (var feed in suite.SuiteContents.SelectMany(product => product.Feeds ?? new List<MediaFeedDefinition>()))
            {
                if (feed.Path.StartsWith(".."))
                {
                    feed.Path = System.IO.Path.GetFullPath(System.IO.Path.Combine(binDir, feed.Path));
                }
            }
            return suite;
        }
    }
}

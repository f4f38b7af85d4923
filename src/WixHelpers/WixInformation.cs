/*
 * Wraps manifest elements in plain objects. Each constructor scans the element's attributes and
 * copies the ones it recognises into its id properties, ignoring all others. The loader links
 * WixBundlePackage and WixFeature into a package-to-features tree, while the state properties and
 * the enums beside them hold detection and request values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Galvero.MelraLix.BootstrapperInstallerApp.WixHelpers
{
    public class WixMbaPrereqPackage
    {
        public WixMbaPrereqPackage(XElement packageNode)
        {
            foreach (XAttribute attribute in packageNode.Attributes())
            {
                // Comparing an XName with a string matches only an attribute named PackageId with
                // no namespace. Without one, Id stays null.
                if (attribute.Name == "PackageId")
                {
                    this.Id = attribute.Value;
                }

            }
        }
        public string Id { get; set; }
        public List<WixFeature> Features { get; set; }
        public PackageState PackageState { get; set; }
        public RequestState RequestedState { get; set; }
    }
    /// <summary>
    /// Id comes from the Feature attribute and PackageId from the Package attribute; an absent
    /// attribute leaves its property null.
    /// </summary>
    public class WixFeature
    {
        public WixFeature(XElement featureNode)
        {
            foreach (XAttribute attribute in featureNode.Attributes())
            {
                if (attribute.Name == "Feature")
                {
                    this.Id = attribute.Value;
                }
                else if (attribute.Name == "Package")
                {
                    this.PackageId = attribute.Value;
                }

            }
        }
        public string Id { get; set; }
        public string PackageId { get; set; }
        /// <summary>
        /// The constructor does not set this; the loader assigns the package whose Id equals
        /// PackageId.
        /// </summary>
        public WixBundlePackage Package { get; set; }
        public FeatureState CurrentState { get; set; }
        public FeatureAction RequestedState { get; set; }
    }
    public class WixBundlePackage
    {
        public WixBundlePackage(XElement packageNode)
        {
            // Features starts empty so the loader can add to it directly. Id comes only from an
            // unqualified Package attribute.
            this.Features = new List<WixFeature>();
            foreach (XAttribute attribute in packageNode.Attributes())
            {
                if (attribute.Name == "Package")
                {
                    this.Id = attribute.Value;
                }

            }
        }
        public string Id { get; set; }
        public List<WixFeature> Features { get; set; }
        public PackageState PackageState { get; set; }
        public RequestState RequestedState { get; set; }

    }
    /// <summary>
    /// These enums are declared in this namespace, so within it they take precedence over the
    /// same-named types imported from the WiX Bootstrapper namespace. The state properties above
    /// therefore use these versions, whose explicit numbers fix each member's integer value.
    /// </summary>
    public enum FeatureState
    {
        Unknown = 0,
        Absent = 1,
        Advertised = 2,
        Local = 3,
        Source = 4
    }
    public enum FeatureAction
    {
        None = 0,
        AddLocal = 1,
        AddSource = 2,
        AddDefault = 3,
        Reinstall = 4,
        Advertise = 5,
        Remove = 6
    }
    public enum PackageState
    {
        Unknown = 0,
        Obsolete = 1,
        Absent = 2,
        Cached = 3,
        Present = 4,
        Superseded = 5
    }
    public enum RelatedOperation
    {
        None = 0,
        Downgrade = 1,
        MinorUpdate = 2,
        MajorUpgrade = 3,
        Remove = 4,
        Install = 5,
        Repair = 6,
    }
    public enum RequestState
    {
        None = 0,
        ForceAbsent = 1,
        Absent = 2,
        Cache = 3,
        Present = 4,
        Repair = 5
    }
}

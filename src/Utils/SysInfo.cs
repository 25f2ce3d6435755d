/*
 * Writes three facts into the Properties element of the data xml file: the OS version string,
 * whether the OS is 64-bit, and the CLR version. Through XmlUtils it loads the file, adds or
 * updates the three nodes and saves the file back. It does nothing when the file is absent and
 * logs instead of throwing on any error.
 */
using System;
using System.IO;
using System.Xml;
using HP.SupportFramework.Common.Utilities;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Records a few facts of the machine in ELRITRAData.xml Properties, so the report and the history carry them.
    /// </summary>
    internal static class SysInfo
    {
        public static void CollectSystemInfo()
        {
            try
            {
                if (!File.Exists(CommonUtils.ELRITRADataXmlFile))
                {
                    return;
                }
                // A null document tells LoadOrSaveXMLDoc to load; the later call with the
                // now-filled document saves it instead.
                XmlDocument dataXmlDoc = null;
                XmlUtils.LoadOrSaveXMLDoc(ref dataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                // If the root has no Properties child, propertiesNode is null and the first update
                // throws. The catch logs this and the file stays unchanged, because the save is
                // never reached.
                XmlNode propertiesNode = dataXmlDoc.DocumentElement.SelectSingleNode("Properties");
                XmlUtils.AddOrUpdateXmlNode(ref dataXmlDoc, "OSVersion", Environment.OSVersion.VersionString, propertiesNode);
                XmlUtils.AddOrUpdateXmlNode(ref dataXmlDoc, "Is64BitOS", Environment.Is64BitOperatingSystem.ToString(), propertiesNode);
                XmlUtils.AddOrUpdateXmlNode(ref dataXmlDoc, "CLRVersion", Environment.Version.ToString(), propertiesNode);
                XmlUtils.LoadOrSaveXMLDoc(ref dataXmlDoc, CommonUtils.ELRITRADataXmlFile);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in CollectSystemInfo: " + ex.Message);
            }
        }
    }
}

/*
 * Returns the installed package's version as a pair whose key reports success. On success the
 * value is "VersionName.VersionCode"; if the package lookup throws, the key is false and the value
 * is the exception message.
 */
using System;
using System.Collections.Generic;
using Android.Content.PM;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.Droid
{
    public class AppVersion : IAppVersion
    {
        public KeyValuePair<bool, string> GetCurrentVersion()
        {
            try
            {
                var context = Forms.Context;
                PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // With VersionName "1.2" and VersionCode 7, the result is "1.2.7".
                var version = string.Format("{0}.{1}", info.VersionName, info.VersionCode);
                return new KeyValuePair<bool, string>(true, version);
            }
            catch (Exception ex)
            {
                return new KeyValuePair<bool, string>(false, ex.Message);
            }
        }
    }
}

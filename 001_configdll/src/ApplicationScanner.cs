/*
 * Asks a games-list COM parser to scan for supported games, then reads each game's name,
 * executable name and install directory by index and registers it through the given
 * application-profile COM object. It returns the names whose registration did not throw, and skips
 * entries that fail.
 */
using System;
using System.Collections.Generic;
using SonicMapperProfileCOMDllLib;
using System.Runtime.InteropServices;

namespace PellaRen
{
    class ApplicationScanner
    {
        /// <summary>
        /// Scan drives for known games
        /// <para>Note that this function is blocking but no to intense</para>
        /// </summary>
        /// <param name="appProfileCOM"></param>
        /// <returns>The names of the applications newly registered</returns>
        public static List<string> Scan(SonicMapperApplicationProfileCOM appProfileCOM, IntPtr pGfxClient)
        {
            List<string> newAppsIdList = new List<string>();

            /////////////////////
            // Check Games Lib
            IParsingGamesListCOM parser = new ParsingGamesListCOMClass();
            // Must run first, because the count and the per-index getters below read the results
            // of this scan.
            parser.ScanSupportedGames();
            int nbApps;
            parser.GetScannedGamesCount(out nbApps);
            for(int i =0;i < nbApps;i++)
            {
                try
                {
                    string appName = null, appPath = null, appExeName = null;
                    parser.GetScannedGamesName(i, ref appName);
                    parser.GetScannedGamesExeName(i, ref appExeName);
                    parser.GetScannedGamesInstallDirectory(i, ref appPath);
                    try
                    {
                        // A COMException here leaves this game out of the returned list without
                        // ending the loop.
                        appProfileCOM.AddApplication(appName, appExeName, appPath, true);
                        newAppsIdList.Add(appName);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // ignore
                    }
                }catch(Exception)
                {
                    // Any other failure, in a getter or in AddApplication, skips only this index.
                    continue;
                }
            }

            return newAppsIdList;
        }
    }
}

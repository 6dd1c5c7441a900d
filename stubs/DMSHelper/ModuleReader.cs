// Stand-in for DMSHelper.ModuleReader, the licence-code reader of the maker's licence module
// (lib/ModuleReader.dll, lib/DMSLibrary.dll), which can't be had. The real reader verifies the signed
// licence codes of a licence file with the maker's keys; those are not here, so this one finds no valid
// code: every module of a licence file stays invalid. Called members only.
using System;
using System.Collections.Generic;

namespace DMSHelper
{
    public class ModuleReader
    {
        public ModuleReader(string dmsLibraryPath, string moduleReaderPath, string licenseId, string extra)
        {
        }

        // Codes of the licence file that pass verification: none without the maker's keys.
        public ModuleList CodesFromContent(string licenseFileContent, ref ClientDetails clientDetails)
        {
            return new ModuleList();
        }

        public class ModuleList : List<ModuleCode>
        {
        }
    }

    public class ModuleCode
    {
        public string Id { get; set; }
        public string HardwareCode { get; set; }
        public string DmsModule { get; set; }
        public DateTime StartDateTime { get; set; }
    }

    public struct ClientDetails
    {
        public string Id { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Downloader.ThirdPartySoftware
{
    /// <summary>
    /// The third-party installers offered with the emulator, from the setting ThirdPartySoftware:
    /// entries "url|arguments", with ';' between them.
    /// </summary>
    public class ThirdPartySoftwareManager
    {
        public List<(string Url, string Arguments)> Installers { get; }

        public ThirdPartySoftwareManager()
        {
            string setting = ConfigurationManager.AppSettings["ThirdPartySoftware"] ?? string.Empty;
            Installers = setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(new[] { '|' }, 2))
                .Select(parts => (parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : string.Empty))
                .ToList();
        }
    }
}

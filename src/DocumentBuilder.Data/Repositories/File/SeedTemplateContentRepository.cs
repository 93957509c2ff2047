/*
 * Loads template content seed data from JSON files in one folder. Each call goes back to disk:
 * Count calls GetAll, and both GetAll and GetAllWithFileNames enumerate the folder again, keep
 * only names ending in ".json" and deserialize each file with Json.NET. A missing folder gives an
 * empty result rather than an error.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DocumentBuilder.Data.Repositories.File
{
    public class SeedTemplateContentRepository : ISeedTemplateContentRepository
    {
        private readonly string _seedTemplateContentFolder;

        public SeedTemplateContentRepository(string seedTemplateContentFolder)
        {
            _seedTemplateContentFolder = seedTemplateContentFolder;
        }

        /// <summary>
        /// Reads and parses every seed file just to count them, so a malformed file makes this
        /// throw as well.
        /// </summary>
        public int Count()
        {
            return GetAll().Count();
        }

        public IEnumerable<TemplateContent> GetAll()
        {
            var list = new List<TemplateContent>();
            if (Directory.Exists(_seedTemplateContentFolder))
            {
                var files = Directory.EnumerateFiles(_seedTemplateContentFolder);
                foreach (var file in files)
                {
                    // The suffix check is case-sensitive, so a file named "a.JSON" is skipped.
                    if (file.EndsWith(".json"))
                    {
                        var content = System.IO.File.ReadAllText(file);
                        var templateContent = JsonConvert.DeserializeObject<TemplateContent>(content);
                        list.Add(templateContent);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The same files as GetAll, each with its name without the extension.
        /// </summary>
        public IEnumerable<(string fileName, TemplateContent TemplateContent)> GetAllWithFileNames() =>
            Directory.Exists(_seedTemplateContentFolder)
                ? Directory.EnumerateFiles(_seedTemplateContentFolder)
                    .Where(file => file.EndsWith(".json"))
                    .Select(file => (Path.GetFileNameWithoutExtension(file), JsonConvert.DeserializeObject<TemplateContent>(System.IO.File.ReadAllText(file))!))
                    .ToList()
                : [];
    }
}

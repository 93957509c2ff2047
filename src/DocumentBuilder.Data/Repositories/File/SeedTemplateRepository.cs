/*
 * Reads seed templates from JSON files in one folder; GetAll rereads the folder on every call and
 * returns an empty list when the folder does not exist.
 */
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace DocumentBuilder.Data.Repositories.File
{
    public class SeedTemplateRepository : ISeedTemplateRepository
    {
        private readonly string _seedTemplateFolder;

        public SeedTemplateRepository(string seedTemplateFolder)
        {
            _seedTemplateFolder = seedTemplateFolder;
        }

        public IEnumerable<Template> GetAll()
        {
            var list = new List<Template>();
            if (Directory.Exists(_seedTemplateFolder))
            {
                var files = Directory.EnumerateFiles(_seedTemplateFolder);
                foreach (var file in files)
                {
                    if (file.EndsWith(".json"))
                    {
                        var content = System.IO.File.ReadAllText(file);
                        // Each matching file must hold one Template object; a file that fails to
                        // parse throws and stops the whole load, and a file containing only null
                        // adds a null entry.
                        var template = JsonConvert.DeserializeObject<Template>(content);
                        list.Add(template);
                    }
                }
            }

            return list;
        }
    }
}

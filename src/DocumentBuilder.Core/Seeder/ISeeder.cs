/*
 * Runs seeding asynchronously for a caller-supplied list of tenant codes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Seeder
{
    public interface ISeeder
    {
        Task Run(IList<string> tenantCodes);
    }
}

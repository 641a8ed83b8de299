/*
 * Lists patch definitions, and merges counter patches read from a given file path.
 */
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface IPatchCatalogService
    {
        void MergeCounterPatches(string counterPatchPath);
        IReadOnlyList<PatchDefinition> GetAll();
    }
}

namespace DocumentBuilder.Core.Queries
{
    /// <summary>
    /// Merges one template content with the sample data store of a group, as HTML, without a
    /// history row.
    /// </summary>
    internal class MergeSampleQueries : IMergeSampleQueries
    {
        private readonly ITemplateContentWithTemplateQueries _templateContentWithTemplateQueries;
        private readonly BuilderCommands _builderCommands;

        public MergeSampleQueries(ITemplateContentWithTemplateQueries templateContentWithTemplateQueries, BuilderCommands builderCommands)
        {
            _templateContentWithTemplateQueries = templateContentWithTemplateQueries;
            _builderCommands = builderCommands;
        }

        /// <summary>
        /// The store name is the lookup's Uri, with [[Group]] standing for the group.
        /// </summary>
        public async Task<DocumentResult> GetMergeSampleDocumentResult(Guid templateContentID, string sampleDataStoreName, string group)
        {
            var templateForMerge = await _templateContentWithTemplateQueries.GetByID(templateContentID);
            var sampleLookup = new MergeLookup { Uri = sampleDataStoreName.Replace("[[Group]]", group) };
            return await _builderCommands.PerformMerge(templateForMerge, [sampleLookup], null, CommonMergeValueTransformers.MergeValueTransformersForHTML);
        }
    }
}

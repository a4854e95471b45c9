/*
 * A compiled BizTalk orchestration keeps its .odx designer model as a string literal in the
 * assembly. The reader walks the assembly's user string heap and returns every literal holding
 * a whole om:MetaModel element. A file that is no .NET assembly holds none.
 */
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

public static class BizTalkOrchestrationOdxReader
{
    public static List<string> ReadDesignerModels(byte[] assembly)
    {
        var models = new List<string>();
        try
        {
            using var pe = new PEReader(new MemoryStream(assembly ?? []));
            if (!pe.HasMetadata)
            {
                return models;
            }

            var reader = pe.GetMetadataReader();
            for (var handle = MetadataTokens.UserStringHandle(1); !handle.IsNil; handle = reader.GetNextHandle(handle))
            {
                var text = reader.GetUserString(handle);
                if (text.Contains("<om:MetaModel", StringComparison.Ordinal) && text.Contains("</om:MetaModel>", StringComparison.Ordinal))
                {
                    models.Add(text);
                }
            }
        }
        catch (BadImageFormatException)
        {
            models.Clear();
        }

        return models;
    }
}

/*
 * Contract for objects that save themselves as JSON to a named file.
 */
namespace OSIPIConnector.OSIPIHierarchy.JSON
{
    internal interface IJsonPersistable
    {
        string GetFilename();

        void ToJsonFile(string filePath);

        string ToJsonString();
    }
}

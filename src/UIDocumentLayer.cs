/// <summary>
/// Serializable pairing of a document id with the sorting order to assign.
/// </summary>
[System.Serializable]
public struct UIDocumentLayer
{
    public string documentId;
    public int sortingOrder;
}

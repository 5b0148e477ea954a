using System;
using UnityEngine;
using UnityEngine.UIElements;

[System.Serializable]
public struct UIDocumentLayer
{
    public string documentId;
    public int sortingOrder;
}

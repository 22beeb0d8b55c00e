/*
 * Declares two list view mode enums: filter combining (AND or OR) and single or multi selection.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace QMAListView
{
    public enum eFilterMode
    {
        AND, OR
    }

    public enum eSelectMode
    {
        Single, Multi
    }
}

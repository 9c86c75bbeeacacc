/*
 * Holds one queued form entry. Name is the field name. Value is the text for Data entries or the
 * file path for File entries.
 */
using System;
using System.Security.Cryptography;

namespace Calmeno.Editor.ServerInteraction
{
    public struct MultiPartFormPair
    {
        public string Name;
        public string Value;
        public MultiPartFormValueType Type;

        public MultiPartFormPair(string name, string value, MultiPartFormValueType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }
    }
}

/*
 * A List of objects tagged with a ListType string, created only with an initial capacity; the tag
 * plays no part in list behavior.
 */
using System;
using System.Collections.Generic;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf.Utils
{
    class ASObjectList : List<Object>
    {
        private string listType;
        public ASObjectList(int capacity) : base(capacity) { }
        public string ListType { get => this.listType; set => this.listType = value; }
    }
}

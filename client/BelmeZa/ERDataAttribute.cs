/*
 * Attaches an RData, built from path, name and type, to an enum member so ERDataUtil.ToRData can
 * read it.
 */
using System;
using UnityEngine;

namespace BelmeZa
{
    public class ERDataAttribute : System.Attribute
    {
        public RData mRData;

        public ERDataAttribute(string aPath, string aName, Type aType)
        {
            mRData = new RData(aPath, aName, aType);
        }
    }
}

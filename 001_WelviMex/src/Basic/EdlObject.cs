/*
 * Serializable class that adds no members to what INPCBase provides.
 */
using System;

namespace WelviMex.Basic
{
    [Serializable]
    public class EdlObject : INPCBase
    {
        public EdlObject()
        {
        }
    }
}

/*
 * Extends Unity's NetworkDiscovery with a read-only ClientType, SHOOTER or VIEWER, held in a field
 * subclasses can set.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace DORDANOR.Networking.Core
{
    public class FNDiscovery : NetworkDiscovery
    {
        public enum ClientType
        {
            SHOOTER, VIEWER
        }

        protected ClientType type;

        public ClientType Type
        {
            get
            {
                return type;
            }
        }

    }
}

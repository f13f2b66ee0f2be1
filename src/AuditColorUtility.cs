using System;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    //AuditColorRequest holds a requested normX, normY position and its color.
    internal class AuditColorRequest
    {
        public float timePos;
        public float normX;
        public float normY;
        public uint rgba;
    }

    internal static class AuditColorUtility
    {
        public delegate void OnTextureAuditColorResultDelegate(int token, int xpos, int ypos, uint rgba);

        private static OnTextureAuditColorResultDelegate _onTextureAuditColorResult = null;
        private const int MAX_AUDIT_PIXELS = 16;

        private static List<AuditColorRequest> _auditColorRequests = new List<AuditColorRequest>();

        //Registers the callback
        public static void Initialize(OnTextureAuditColorResultDelegate callback)
        {
            _onTextureAuditColorResult += callback;
        }

        //Unregisters the callback
        public static void UnInitialize()
        {
            _onTextureAuditColorResult = null;
        }

        //Match the requests against the texture point being audited. Callbacks get called within.
        public static void AuditColor(int playbackToken, Vector2 texel, Vector3 p, bool flipX, bool actualFlipY)
        {
            List<AuditColorRequest> reqs = GetRequests();

            ///p = the raycasted xy from the requested XY + shader info

            for (int i = 0; i < reqs.Count; i++)
            {
                float SnormX = reqs[i].normX;
                float SnormY = reqs[i].normY;
                float XnormX = flipX ? (1 - SnormX) : SnormX;
                float XnormY = actualFlipY ? (1 - SnormY) : SnormY;
                if (XnormX == p.x && XnormY == p.y)
                {
                    if (_onTextureAuditColorResult != null)
                    {
                        //this is the registered global callback
                        _onTextureAuditColorResult(playbackToken, (int)texel.x, (int)texel.y, reqs[i].rgba);
                    }
                }
            }
        }

        //This function pushes new requests with the given data from the api.
        public static void OnAuditColorRequest(int token, float timePos, float normX, float normY, uint rgba, int playbackToken)
        {
            if (playbackToken == token && _auditColorRequests.Count < MAX_AUDIT_PIXELS)
            {
                AuditColorRequest req = new AuditColorRequest();
                req.timePos = timePos;
                req.normX = normX;
                req.normY = normY;
                req.rgba = rgba;
                _auditColorRequests.Add(req);
            }
        }

        //Clears the aggregated requests.
        public static void ClearRequests()
        {
            _auditColorRequests.Clear();
        }

        //Return the list
        private static List<AuditColorRequest> GetRequests()
        {
            return _auditColorRequests;
        }

    }
}

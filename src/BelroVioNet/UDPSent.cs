/*
 * Debug-only send hook; calls compile away outside DEBUG builds.
 */
using System.Diagnostics;

namespace BelroVioNet
{
    static class UDPSent
    {
        [Conditional("DEBUG")]
        public static void Send(params string[] strInfos)
        {
        }
    }
}

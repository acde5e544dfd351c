/*
 * Lists the window kinds, with protobuf names matching each value's schema entry.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using gRPC = global::Grpc.Core;

namespace SerenityCompanion.Models
{
    public enum ShowWindowType
    {
        /// <summary>
        /// Main is zero, so protobuf treats it as the default when unset.
        /// </summary>
        [pbr::OriginalName("Main")] Main = 0,
        [pbr::OriginalName("About")] About = 1,
        [pbr::OriginalName("Settings")] Settings = 2,
    }
}

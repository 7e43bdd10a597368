/*
 * Serializable choice of environment; Stage is first, so it is the default value.
 */
using System;

namespace IxbeLor.Core.Utils
{
    [Serializable]
    public enum DevEnvironmentType
    {
        Stage,
        Production,
        Dev,
    }
}

/*
 * Declares the kinds of lighting command and the contract every command carries: its kind, a
 * parameter typed only as object, and its creation time. A separate interface describes global
 * brightness data, which holds a level and a flag for including power status.
 */
using System;
using Intrepid.FX.API.Core.Lighting;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.Core.Lighting;
using API = SOLRATRA.FX.API.Core.Lighting;
using RPC = SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using System.Collections.Concurrent;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Lighting
{
    public enum APICommandType
    {
        StartAnimation,
        StopAnimation,
        SetDefaultCustomAnimation,
        SetDefaultPredefinedAnimation,
        PlayAnimation,
        PlayCustomizedPredifinedAnimation,
        SetBootupAnimation,
        SetColorsForMacroModes,
		SetGlobalBrightnessLevel
    }

    public interface ISetGlobalBrightnessLevelCommandData
    {
		int Brightness { get; }
		bool IncludePowerStatus { get; }
    }

    public interface IAPICommand
    {
        APICommandType CommandType { get; }

        object Parameter { get; }

        DateTime CreationTime { get; }
    }
}

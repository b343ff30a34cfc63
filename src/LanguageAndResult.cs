/*
 * Holds the interface language options and a plain result record: per-machine use, per-machine
 * power, machines needed and total power.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace PowerPlantCalc;

public enum Language { English, Chinese, Turkish }

public struct Result
{
    public double PerMachine;
    public double MachinePower;
    public double Machines;
    public double TotalPower;
}

/*
 * Stand-in for the WeatherRegistry mod: the registry of weathers, each with an effect that holds
 * its effect object. The plug-in reads these by reflection under exactly these names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeatherRegistry;

public static class WeatherManager
{
    public static Dictionary<string, Weather> WeathersDictionary { get; set; }
}

public class Weather
{
    public WeatherEffect Effect;
}

public class WeatherEffect
{
    public GameObject EffectObject;
}

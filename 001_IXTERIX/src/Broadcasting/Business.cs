/*
 * Serializable record that pairs a string Key with a Data map of string keys to dynamically typed
 * values; Data starts empty.
 */
using System;
using System.Collections.Generic;
using IXTERIX;
using IXTERIX.Broadcasting;

namespace IXTERIX.Broadcasting {
    [Serializable]
    public class Business {
        public string Key { get; set; }
        public Dictionary<string, dynamic> Data { get; set; } = new Dictionary<string, dynamic>();

    }
}

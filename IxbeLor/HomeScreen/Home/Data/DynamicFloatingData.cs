/*
 * Holds a sprite, an end date and an ordering index for a floating home-screen item.
 */
using System;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.Data
{
    public class DynamicFloatingData
    {
        public Sprite FloatingSprite { get; set; }
        public DateTime EndDate { get; set; }
        public int OrderIndex { get; set; }
    }
}

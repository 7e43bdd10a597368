/*
 * Pairs one card type with sprite and texture arrays ordered by the card value enum. CardView
 * picks the entry by type and indexes both arrays by value.
 */
using Core.Attributes;
using Core.Extensions;
using UnityEngine;

namespace Features.Gameplay
{
    [System.Serializable]
    public class CardSpriteData
    {
        [SerializeField] private Data.CardType type;
        [SerializeField, EnumNamedArray(typeof(Data.CardValue))] private Sprite[] cardFrontImageSprites;   
        [SerializeField, EnumNamedArray(typeof(Data.CardValue))] private Texture2D[] cardFrontImageTextures;   

        public Data.CardType Type => type;
        public Sprite[] CardFrontImageSprites => cardFrontImageSprites;
        public Texture2D[] CardFrontImageTextures => cardFrontImageTextures;
    }
}

/*
 * Categories of information, numbered in blocks of ten so that each group's base value comes
 * before its subtypes, for example Man2Car = 11.
 */
namespace TalroVia.Service.Entity
{
    using ProtoBuf;

    [ProtoContract(ImplicitFields=ImplicitFields.AllFields)]
    public enum InfoType
    {
        All,
        ManCar=10,
        Man2Car,
        Car2Man,
        ZhaoPin = 20,
        ZhaoPinA,
        ZhaoPinB, 
        House = 30,
        /// <summary>
        /// Implicit numbering continues from House, so HouseRentA is 31 and HouseSale is 34.
        /// </summary>
        HouseRentA,        
        HouseRentB,
        HouseBuy,
        HouseSale,
        Our = 40,
        OurAudioAd,
        Gov = 50,
        Sns = 60,
        Me = 70,
        Other = 100
    }
}

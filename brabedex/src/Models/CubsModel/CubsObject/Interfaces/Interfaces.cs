/*
 * Declares small contracts through which models expose a type tag, a value, a unit or a style.
 * IStyle is built from the tag and value contracts.
 */
using Newtonsoft.Json;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using System;
using System.Collections.Generic;

namespace brabedex.Models.CubsModel.CubsObject.Interfaces
{
    public interface ITypedItem<T>
    {
        T Type { get; set; }
    }

    public interface IValueItem<T>
    {
        T Value { get; set; }
    }

    /// <summary>
    /// Fixes the tag to a string and the value to the concrete StyleValue class, not to
    /// IStyleValue.
    /// </summary>
    public interface IStyle : ITypedItem<string>, IValueItem<StyleValue> 
    { 
    }

    public interface IStyleValue
    {
        double Opacity { get; set; }
        List<double> Color { get; set; }
    }

    public interface IUnitItem
    {
        Unit Unit { get; set; }
    }

    public interface IStyledItem
    {
        IStyle Style { get; set; }
    }

    /// <summary>
    /// Marks the geometry values that TGeometry.Value can hold.
    /// </summary>
    public interface ICubsGeometry
    {
    }
}

using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Template info of an element type; elements of the same type count as the same template.
    /// </summary>
    public sealed class ElementTemplateInfo : TemplateInfo
    {
        /// <summary>
        /// Element types that are exchanged for another type when they are used as a template.
        /// </summary>
        public static readonly Dictionary<Type, Type> ElementTemplateInfoMappingTable = new Dictionary<Type, Type>();

        #region CTor

        private ElementTemplateInfo(Type elementType)
            : base(elementType.FullName, I18NDescriptionAttribute.GetDescription(elementType))
        {
        }

        public static ElementTemplateInfo Create(Type elementType)
        {
            if (elementType == null)
                throw new ArgumentNullException(nameof(elementType));

            return new ElementTemplateInfo(elementType);
        }

        #endregion CTor
    }
}

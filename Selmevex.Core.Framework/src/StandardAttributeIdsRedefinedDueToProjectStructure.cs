/*
 * Holds GdtType, a fixed DynamicAttributeId built from a constant Guid and its own name, which
 * QueryToken.ReadXml compares lbaids against.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;
//DynObjDefinitionAttr:__aPromiseNotToCreateNewAttributeIdsInThisFile_NotEvenIfYouThinkYouOughtTo

namespace Selmevex.Core.Framework;

public static class StandardAttributeIdsRedefinedDueToProjectStructure
{
    public static readonly DynamicAttributeId GdtType = new(new Guid("22170464-EFE7-4a73-8186-AFB2ADDFE607"), nameof(GdtType));
}

/*
 * Declares marker attributes that carry no behaviour of their own. Each one only states, through
 * AttributeUsage, which kinds of declarations it may be placed on. RenameAttribute is the only one
 * that holds data: a target string that is fixed at construction and read back through GetTarget.
 * Whatever reads these markers is not part of these files, so they have no effect on the code
 * here.
 */
using System;
using UnityEngine;

namespace Beebyte.Obfuscator
{
    /// <summary>
    /// Allowed on classes and methods only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DoNotFakeAttribute : Attribute { }

    /// <summary>
    /// Allowed on methods only, unlike the broader attributes below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ObfuscateLiteralsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
                    | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class RenameAttribute : Attribute
    {
        private readonly string target;

        /// <summary>
        /// Because this constructor is private, the attribute can only be applied with a target
        /// string argument.
        /// </summary>
        private RenameAttribute() { }

        public RenameAttribute(string target)
        {
            this.target = target;
        }

        public string GetTarget()
        {
            return target;
        }
    }

    /// <summary>
    /// Allowed on events but not on parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
                    | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class ReplaceLiteralsWithNameAttribute : Attribute { }

    /// <summary>
    /// Has the same target set as SkipRenameAttribute, including parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
                    | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter
                    | AttributeTargets.Delegate)]
    public class SkipAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
                    | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter
                    | AttributeTargets.Delegate)]
    public class SkipRenameAttribute : Attribute { }
}

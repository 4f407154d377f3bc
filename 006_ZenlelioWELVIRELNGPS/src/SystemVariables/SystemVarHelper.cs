namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Collections.Generic;

    using Zenlelio.WELVIREL.Globals.SystemExpressions;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;

    using Element = Zenlelio.WELVIREL.NGPS.Element.Element;
    using ISystemVarConnectedElement = Zenlelio.WELVIREL.NGPS.Element.ISystemVarConnectedElement;
    using IWritableSystemVarConnectedElement = Zenlelio.WELVIREL.NGPS.Element.IWritableSystemVarConnectedElement;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;

    /// <summary>
    /// Finds the system variables that report elements depend on and turns evaluated values into
    /// text, whole numbers, decimals or dates. Every conversion returns null when a reference-type
    /// argument or the handler result is null.
    /// </summary>
    public static class SystemVarHelper
    {
        /// <summary>
        /// Frequently used system variables can be cached per thread.
        /// </summary>
        [ThreadStatic]
        static LruCache<string, VariableCacheEntry[]> _CachedVariablesInExpressions;

        /// <summary>
        /// Created lazily because a ThreadStatic field initializer would run on only one thread;
        /// every other thread would see null. Each thread therefore owns its own cache and needs no
        /// locking.
        /// </summary>
        static LruCache<string, VariableCacheEntry[]> CachedVariablesInExpressions => _CachedVariablesInExpressions ?? (_CachedVariablesInExpressions = new LruCache<string, VariableCacheEntry[]>( 100, 1000, true ));

        /// <summary>
        /// Gets the primary variables written by the specified consumer.
        /// </summary>
        /// <param name="consumer">The consumer for which primary variable will be returned.</param>
        /// <returns>the primary variables written by the specified consumer or <c>null</c>.</returns>
        public static SystemVar GetVariable( Element consumer )
        {
            if( consumer?.SystemVariables == null )
                return null;

            // Only writable elements have a primary variable; for any other element this is null
            // and the method returns null.
            var primaryVariable = ( consumer as IWritableSystemVarConnectedElement )?.PrimaryVariable;
            // Text without a '$' cannot contain a system variable reference, so parsing is
            // skipped.
            if( !string.IsNullOrEmpty( primaryVariable ) && primaryVariable.Contains( '$' ) )
                return SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariable( primaryVariable, consumer.SystemVariables );

            return null;
        }

        /// <summary>
        /// Gets all dependent variables for the specified consumer.
        /// </summary>
        /// <param name="element">The consumer.</param>
        /// <returns>an array containing all variables used for properties of this consumer or an empty array.</returns>
        [DebuggerStepThrough]
        public static SystemVar[] GetVariables( Element element )
        {
            var systemVarUser = element as ISystemVarConnectedElement;
            if( systemVarUser == null )
                return EmptySystemVars;

            // Elements not yet attached to a page or report have no collection to resolve against
            // and report no dependencies.
            var systemVarCollection = element.Page?.Report?.SystemInformation;
            if( systemVarCollection == null )
                return EmptySystemVars;

            return GetVariables( systemVarUser, systemVarCollection );
        }

        /// <summary>
        /// Gets all dependent variables for the specified consumer.
        /// </summary>
        /// <param name="consumer">The consumer.</param>
        /// <param name="systemVarCollection">The system var collection.</param>
        /// <returns>an array containing all variables used for properties of this consumer or an empty array.</returns>
        [DebuggerStepThrough]
        public static SystemVar[] GetVariables( ISystemVarConnectedElement consumer, ISystemVarCollection systemVarCollection )
        {
            if( consumer == null )
                throw new ArgumentNullException( nameof( consumer ) );
            if( systemVarCollection == null )
                throw new ArgumentNullException( nameof( systemVarCollection ) );

            var expressions = consumer.DependentVariables;
            // Returns the shared empty array instead of allocating one.
            if( expressions.Length == 0 )
                return EmptySystemVars;

            var result = new List<SystemVar>( expressions.Length );

            foreach( var expression in expressions )
            {
                // Cheap pre-filter: expressions without '$' are neither parsed nor cached.
                if( string.IsNullOrEmpty( expression ) || !expression.Contains( '$' ) )
                    continue;

                VariableCacheEntry[] entries;
                if( CachedVariablesInExpressions.TryGetValue( expression, out entries ) )
                {
                    // Cache hits store only name and parameter count, never the SystemVar objects,
                    // so each call resolves them again against the collection passed in. Entries
                    // that collection does not know are dropped instead of failing, so one cache
                    // can serve reports with different variable sets.
                    result.AddRange( entries.Select( v => systemVarCollection.GetVariable( v.Name, v.ParameterCount ) )
                                            .FilterNull() );
                }
                else
                {
                    // An expression that fails to parse contributes no variables; the
                    // LanguageException is swallowed so the other expressions of the consumer are
                    // still collected.
                    try
                    {
                        var systemVars = ExtractSystemVariables( expression, systemVarCollection );
                        result.AddRange( systemVars );
                        // The cache key is the expression text alone, so the same expression
                        // yields the same names whatever collection produced them. Only successful
                        // extractions are stored; an expression that throws is parsed again on
                        // every call.
                        CachedVariablesInExpressions.Add( expression, systemVars.Select( v => new VariableCacheEntry( v.Name, v.ParameterInfos.Length ) ).ToArray() );
                    }
                    catch( LanguageException )
                    {
                    }
                }
            }

            // Different expressions can reference the same variable, and nested expansion can
            // yield it more than once, so duplicates are removed here using SystemVarComparer.
            return result.Distinct( SystemVarComparer.Instance ).ToArray(); //filter multiple occurrences of the same variable.
        }

        static SystemVar[] GetDependentSystemVariables( string expression, ISystemVarCollection systemVarCollection )
        {
            // Parses in the mode selected by the true argument and returns only the distinct
            // variables used; a null usage result becomes an empty array.
            var variables = SystemExpressionEngine.ExtractSystemVariableUsage( SystemExpressionEngine.ThreadInstance.Parse( expression, true ), systemVarCollection );
            return variables?.Select( v => v.Key )
                            .ToArray() ?? System.Array.Empty<SystemVar>();
        }

        static SystemVar[] ExtractSystemVariables( string expression, ISystemVarCollection systemVarCollection )
        {
            return ExtractSystemVariables( expression, systemVarCollection, new HashSet<SystemVar>( SystemVarComparer.Instance ) );
        }

        static SystemVar[] ExtractSystemVariables( string expression, ISystemVarCollection systemVarCollection, HashSet<SystemVar> visited )
        {
            if( systemVarCollection == null )
                throw new ArgumentNullException( nameof( systemVarCollection ) );

            var result = new List<SystemVar>();

            foreach( var referencedVars in GetDependentSystemVariables( expression, systemVarCollection ) )
            {
                switch( referencedVars )
                {
                    case UserDefinedSystemVar userdefinedVar:
                        // User-defined variables are expanded recursively into the variables their
                        // own expressions use, so the result lists only leaf variables. A
                        // user-defined variable that was already expanded is skipped, so an
                        // expression that refers back to itself ends the recursion.
                        if( visited.Add( userdefinedVar ) )
                            result.AddRange( ExtractSystemVariables( userdefinedVar.Expression, systemVarCollection, visited ) );
                        break;

                    case UserdefinedWritableSystemVar userdefinedWritableSystemVar:
                        if( visited.Add( userdefinedWritableSystemVar ) )
                            result.AddRange( ExtractSystemVariables( userdefinedWritableSystemVar.Expression, systemVarCollection, visited ) );
                        break;

                    default:
                        result.Add( referencedVars );
                        break;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarString<br/>
        /// -SystemVarTimeSpan<br/>
        /// types to string.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static string ToString<T>( SystemVar variable, CallingContext context, T? param, Func<SystemVar, CallingContext, T, object> handler ) where T : struct
        {
            // A missing nullable argument means the handler is not called at all.
            if( param == null )
                return null;

            var result = handler( variable, context, param.Value );
            return result == null ? null : Convert.ToString( result );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarString<br/>
        /// -SystemVarTimeSpan<br/>
        /// types to string.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static string ToString<T>( SystemVar variable, CallingContext context, T param, Func<SystemVar, CallingContext, T, object> handler )
        {
            // The ValueType test keeps value-type arguments from ever counting as null, so only
            // null references and empty nullables short-circuit.
            if( !( param is ValueType ) && param == null )
                return null;

            var result = handler( variable, context, param );
            return result == null ? null : Convert.ToString( result );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarString<br/>
        /// -SystemVarTimeSpan<br/>
        /// types to string.
        /// </summary>
        /// <typeparam name="T1">the type of the variable parameter 1.</typeparam>
        /// <typeparam name="T2">the type of the variable parameter 2.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param1">The variable param 1.</param>
        /// <param name="param2">The variable param 2.</param>
        /// <param name="handler">The handler.</param>
        public static string ToString<T1, T2>( SystemVar variable, CallingContext context, T1 param1, T2 param2, Func<SystemVar, CallingContext, T1, T2, object> handler )
        {
            if( !( param1 is ValueType ) && param1 == null )
                return null;

            if( !( param2 is ValueType ) && param2 == null )
                return null;

            var result = handler( variable, context, param1, param2 );
            return result == null ? null : Convert.ToString( result );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarString<br/>
        /// -SystemVarTimeSpan<br/>
        /// types to string.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="handler">The handler.</param>
        public static string ToString( this SystemVar variable, CallingContext context, Func<SystemVar, CallingContext, object> handler )
        {
            var result = handler( variable, context );
            return result == null ? null : Convert.ToString( result );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to int32.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static int? ToInteger<T>( SystemVar variable, CallingContext context, T? param, Func<SystemVar, CallingContext, T, object> handler ) where T : struct
        {
            if( param == null )
                return null;

            var result = handler( variable, context, param.Value );
            if( result != null )
            {
                try
                {
                    // Any conversion failure, such as overflow or a non-numeric result, gives null
                    // instead of an exception. Convert.ToInt32 rounds doubles to even, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    return Convert.ToInt32( result );
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to int32.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static int? ToInteger<T>( SystemVar variable, CallingContext context, T param, Func<SystemVar, CallingContext, T, object> handler )
        {
            if( !( param is ValueType ) && param == null )
                return null;

            var result = handler( variable, context, param );
            if( result != null )
            {
                try
                {
                    // Same rule as the nullable overload: conversion failures become null.
                    return Convert.ToInt32( result );
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to int32.
        /// </summary>
        /// <typeparam name="T1">the type of the variable parameter 1.</typeparam>
        /// <typeparam name="T2">the type of the variable parameter 2.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param1">The variable param 1.</param>
        /// <param name="param2">The variable param 2.</param>
        /// <param name="handler">The handler.</param>
        public static int? ToInteger<T1, T2>( SystemVar variable, CallingContext context, T1 param1, T2 param2, Func<SystemVar, CallingContext, T1, T2, object> handler )
        {
            if( !( param1 is ValueType ) && param1 == null )
                return null;

            if( !( param2 is ValueType ) && param2 == null )
                return null;

            var result = handler( variable, context, param1, param2 );
            if( result != null )
            {
                try
                {
                    return Convert.ToInt32( result );
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to int32.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="handler">The handler.</param>
        public static int? ToInteger( this SystemVar variable, CallingContext context, Func<SystemVar, CallingContext, object> handler )
        {
            var result = handler( variable, context );
            if( result != null )
            {
                try
                {
                    // Conversion errors are deliberately ignored and end in the null return below.
                    return Convert.ToInt32( result );
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to double
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static double? ToDouble<T>( SystemVar variable, CallingContext context, T? param, Func<SystemVar, CallingContext, T, object> handler ) where T : struct
        {
            if( param == null )
                return null;

            var result = handler( variable, context, param.Value );
            if( result != null )
            {
                try
                {
                    // Failures such as a non-numeric string result are swallowed and end in a null
                    // return.
                    return Convert.ToDouble( result );
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to double
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static double? ToDouble<T>( SystemVar variable, CallingContext context, T param, Func<SystemVar, CallingContext, T, object> handler )
        {
            if( !( param is ValueType ) && param == null )
                return null;

            var result = handler( variable, context, param );
            if( result != null )
            {
                try
                {
                    return Convert.ToDouble( result );
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to double
        /// </summary>
        /// <typeparam name="T1">the type of the variable parameter 1.</typeparam>
        /// <typeparam name="T2">the type of the variable parameter 2.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param1">The variable param 1.</param>
        /// <param name="param2">The variable parm 2.</param>
        /// <param name="handler">The handler.</param>
        public static double? ToDouble<T1, T2>( SystemVar variable, CallingContext context, T1 param1, T2 param2, Func<SystemVar, CallingContext, T1, T2, object> handler )
        {
            if( !( param1 is ValueType ) && param1 == null )
                return null;

            if( !( param2 is ValueType ) && param2 == null )
                return null;

            var result = handler( variable, context, param1, param2 );
            if( result != null )
            {
                try
                {
                    return Convert.ToDouble( result );
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDecimal<br/>
        /// -SystemVarDouble<br/>
        /// -SystemVarInt32<br/>
        /// -SystemVarInt64<br/>
        /// types to double
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="handler">The handler.</param>
        public static double? ToDouble( this SystemVar variable, CallingContext context, Func<SystemVar, CallingContext, object> handler )
        {
            var result = handler( variable, context );
            if( result != null )
            {
                try
                {
                    return Convert.ToDouble( result );
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDateTime<br/>
        /// types to <see cref="DateTime"/>.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static DateTime? ToDateTime<T>( SystemVar variable, CallingContext context, T? param, Func<SystemVar, CallingContext, T, object> handler ) where T : struct
        {
            if( param == null )
                return null;

            // Unlike the numeric helpers, this is a plain cast: a handler returning anything other
            // than a DateTime or null throws InvalidCastException.
            return (DateTime?)handler( variable, context, param.Value );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDateTime<br/>
        /// types to <see cref="DateTime"/>.
        /// </summary>
        /// <typeparam name="T">the type of the variable parameter.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param">The variable param.</param>
        /// <param name="handler">The handler.</param>
        public static DateTime? ToDateTime<T>( SystemVar variable, CallingContext context, T param, Func<SystemVar, CallingContext, T, object> handler )
        {
            if( !( param is ValueType ) && param == null )
                return null;

            return (DateTime?)handler( variable, context, param );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDateTime<br/>
        /// types to <see cref="DateTime"/>.
        /// </summary>
        /// <typeparam name="T1">the type of the variable parameter 1.</typeparam>
        /// <typeparam name="T2">the type of the variable parameter 2.</typeparam>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="param1">The param1.</param>
        /// <param name="param2">The param2.</param>
        /// <param name="handler">The handler.</param>
        public static DateTime? ToDateTime<T1, T2>( SystemVar variable, CallingContext context, T1 param1, T2 param2, Func<SystemVar, CallingContext, T1, T2, object> handler )
        {
            if( !( param1 is ValueType ) && param1 == null )
                return null;

            if( !( param2 is ValueType ) && param2 == null )
                return null;

            return (DateTime?)handler( variable, context, param1, param2 );
        }

        /// <summary>
        /// Evaluates the system var and converts<br/>
        /// -SystemVarDateTime<br/>
        /// types to <see cref="DateTime"/>.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="handler">The handler.</param>
        public static DateTime? ToDateTime( this SystemVar variable, CallingContext context, Func<SystemVar, CallingContext, object> handler )
        {
            // Cast, not conversion: the handler must return a DateTime or null.
            return (DateTime?)handler( variable, context );
        }

        /// <summary>
        /// An empty variable array.
        /// </summary>
        static readonly SystemVar[] EmptySystemVars = new SystemVar[ 0 ];
        /// <summary>
        /// The cache key pair stored in place of a SystemVar, so cached data holds no reference to
        /// any particular collection. The parameter count tells apart overloads that share a name.
        /// </summary>
        struct VariableCacheEntry
        {
            public VariableCacheEntry( string name, int parameterCount )
            {
                // A null name would break GetHashCode, so it is rejected here.
                Name = name ?? throw new ArgumentNullException( nameof( name ) );
                ParameterCount = parameterCount;
            }

            public string Name { get; }
            public int ParameterCount { get; }

            bool Equals( VariableCacheEntry other )
            {
                return Name == other.Name && ParameterCount == other.ParameterCount;
            }

            public override bool Equals( object obj )
            {
                if( !( obj is VariableCacheEntry ) )
                    return false;

                var other = (VariableCacheEntry)obj;
                return Equals( other );
            }

            public override int GetHashCode()
            {
                // Multiplication binds tighter than XOR, so this is (hash * 397) ^ count; equal
                // names with different parameter counts hash differently.
                return Name.GetHashCode() * 397 ^ ParameterCount;
            }
        }
    }
}

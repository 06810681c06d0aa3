/*
 * Creates objects of a runtime type by calling a public constructor through compiled expression
 * delegates. The delegates are cached per target type and per combination of argument types. The
 * one-, two- and three-argument helpers fill unused slots with NoArgument and all lead into
 * FactoryCache, so every call uses one three-parameter delegate shape.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

internal static partial class InstanceFactory
{
	private static class FactoryCache<T, U, V>
	{
		/// <summary>
		/// As a static field of a generic class, this dictionary exists separately for each
		/// combination of T, U and V.
		/// </summary>
		private static readonly Dictionary<Type, Func<T, U, V, object>> constructors = new Dictionary<Type, Func<T, U, V, object>>();

		public static object Create(Type type, T first, U second, V third)
		{
			EnsureConstructor(type);
			return constructors[type](first, second, third);
		}

		private static void EnsureConstructor(Type type)
		{
			if (constructors.ContainsKey(type))
			{
				return;
			}
			Type[] array = new Type[3]
			{
				typeof(T),
				typeof(U),
				typeof(V)
			};
			// NoArgument slots are removed, so CreateInstanceWithArg<string> looks for a
			// constructor that takes a single string.
			Type[] argumentTypes = array.Where((Type argumentType) => argumentType != typeof(NoArgument)).ToArray();
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, CallingConventions.HasThis, argumentTypes, new ParameterModifier[0]);
			ParameterExpression[] parameters = new ParameterExpression[3]
			{
				Expression.Parameter(typeof(T), StringLookup.ResolveString(674333811)),
				Expression.Parameter(typeof(U), StringLookup.ResolveString(674333806)),
				Expression.Parameter(typeof(V), StringLookup.ResolveString(674333721))
			};
			// The lambda still declares all three parameters, but only the leading ones that match
			// real arguments reach the constructor; the trailing null placeholders are ignored.
			ParameterExpression[] arguments = parameters.Take(argumentTypes.Length).ToArray();
			NewExpression body = Expression.New(constructor, arguments);
			constructors[type] = Expression.Lambda<Func<T, U, V, object>>(body, parameters).Compile();
		}
	}

	public static object CreateInstance(this Type type)
	{
		return type.CreateInstanceWithArg<NoArgument>(null);
	}

	public static object CreateInstanceWithArg<TArg>(this Type type, TArg arg)
	{
		return type.CreateInstanceWithTwoArgs<TArg, NoArgument>(arg, null);
	}

	public static object CreateInstanceWithTwoArgs<TArg1, TArg2>(this Type type, TArg1 arg1, TArg2 arg2)
	{
		return type.CreateInstanceWithThreeArgs<TArg1, TArg2, NoArgument>(arg1, arg2, null);
	}

	public static object CreateInstanceWithThreeArgs<TArg1, TArg2, TArg3>(this Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3)
	{
		return FactoryCache<TArg1, TArg2, TArg3>.Create(type, arg1, arg2, arg3);
	}
}

/*
 * Declares a callback delegate that takes one Exception and returns nothing.
 */
using System;

internal delegate void ConnectionCallback(Exception exception);

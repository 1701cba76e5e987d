/*
 * Declares an attribute that takes one string argument and keeps nothing.
 */
using System;

namespace App {
    public class AssemblyInfoAttribute: Attribute {
        public AssemblyInfoAttribute(string str){}
    }
}

/*
 * Message naming a program component by its UId together with its file name; the constructor takes
 * the UId first.
 */
using System;

namespace OnlineMode.Application.Messages
{
    public sealed class AddProgramRootVariables
    {
        public string FileName { get; }
        
        public Guid ComponentUId { get; }
        
        public AddProgramRootVariables(Guid programComponentUId, string fileName)
        {
            FileName = fileName;
            ComponentUId = programComponentUId;
        }
    }
}

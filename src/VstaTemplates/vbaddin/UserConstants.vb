' Declares an empty public module, UserConstants, which has no members.
Namespace VstaTemplate
    Public Module UserConstants
    End Module
End Namespace

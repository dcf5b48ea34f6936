' Holds six public shared subs, each taking a SimulationData from Vsta.Host; every body is empty,
' so any call returns at once without reading or changing its argument.
Imports Vsta.Host

Namespace VstaTemplate
    Public Class Events
        Public Shared Sub SimStart(ByVal data As SimulationData)
        End Sub

        Public Shared Sub TimeZero(ByVal data As SimulationData)
        End Sub

        Public Shared Sub SimEvent(ByVal data As SimulationData)
        End Sub

        Public Shared Sub EndOfTime(ByVal data As SimulationData)
        End Sub

        Public Shared Sub SimEnd(ByVal data As SimulationData)
        End Sub

        Public Shared Sub SimCustomize(ByVal data As SimulationData)
        End Sub
    End Class
End Namespace

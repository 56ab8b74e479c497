namespace OnlineMode.Application.Domain.Session.Commands;

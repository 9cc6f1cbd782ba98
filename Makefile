# build: the program, its tests and the stand-ins; test: build, then run every test;
# start: build, then start the program on the stand-ins (see README.md).
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
XUNIT = $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
RUN = MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/build/native xvfb-run -a mono

.PHONY: build test start

build:
	$(MAKE) -C stubs/native
	dotnet build -nologo -v q stubs/sqlserver/SqlServerStub.csproj
	dotnet build -nologo -v q Tests/TaldaDor.Tests.csproj

test: build
	$(RUN) $(XUNIT) build/tests/TaldaDor.Tests.dll

start: build
	bash start.sh
